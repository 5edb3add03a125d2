/*
 * Tests the validation attributes by running them through Validator.TryValidateProperty on small
 * forms whose string properties each carry one attribute. Form relies on default messages and
 * FormWithMessages sets ErrorMessage, so one theory checks both texts for the same failing value.
 * ConditionalForm holds the If variants, which validate only while another property of the
 * instance equals PropertyValue. The Validate helper turns each run into the first error message,
 * or null.
 */
using Calvivan.Wpf.Core.DataModels.Validation.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using Xunit;
using static Calvivan.Wpf.Core.DataModels.Validation.Attributes.NumberValidatorAttribute;

namespace Calvivan.Wpf.Core.Tests
{
    public class ValidatorTests
    {
        /// <summary>
        /// One property per validator with no ErrorMessage set, so each rejection reports the
        /// attribute's default text.
        /// </summary>
        private class Form
        {
            [DateValidator] public string Date { get; set; }
            [EmailValidator] public string Email { get; set; }
            /// <summary>
            /// NumberTypes.Int accepts "42" but rejects "4.2".
            /// </summary>
            [NumberValidator(NumberType = NumberTypes.Int)] public string Number { get; set; }
            [PersonNameValidator] public string PersonName { get; set; }
            [PhoneNumberValidator] public string PhoneNumber { get; set; }
            [RegexValidator(RegexPattern = "^[0-9]+$")] public string Regex { get; set; }
            /// <summary>
            /// StartsWith and EndsWith anchor their pattern: "cab" fails although it contains "ab",
            /// and "yzx" fails although it contains "yz", while "^[0-9]+$" rejects "12a".
            /// </summary>
            [StartsWithValidator(RegexPattern = "ab")] public string StartsWith { get; set; }
            [EndsWithValidator(RegexPattern = "yz")] public string EndsWith { get; set; }
            /// <summary>
            /// A value must convert to int: "12" passes, "twelve" fails, and the message names the
            /// type as Int32.
            /// </summary>
            [TypeValidator(ValueType = typeof(int))] public string Type { get; set; }
            /// <summary>
            /// Hex parsing into a byte: "0xFF" is 255 and passes, "0x100" is 256, one above the
            /// byte maximum of 255, and fails.
            /// </summary>
            [NumberValidator(NumberType = NumberTypes.Byte, NumberStyle = NumberStyles.AllowHexSpecifier)] public string HexByte { get; set; }
        }

        /// <summary>
        /// The same validators with ErrorMessage set, so their failures report "Custom" instead of
        /// the default text; HexByte has no counterpart here.
        /// </summary>
        private class FormWithMessages
        {
            [DateValidator(ErrorMessage = "Custom")] public string Date { get; set; }
            [EmailValidator(ErrorMessage = "Custom")] public string Email { get; set; }
            [NumberValidator(NumberType = NumberTypes.Int, ErrorMessage = "Custom")] public string Number { get; set; }
            [PersonNameValidator(ErrorMessage = "Custom")] public string PersonName { get; set; }
            [PhoneNumberValidator(ErrorMessage = "Custom")] public string PhoneNumber { get; set; }
            [RegexValidator(RegexPattern = "^[0-9]+$", ErrorMessage = "Custom")] public string Regex { get; set; }
            [StartsWithValidator(RegexPattern = "ab", ErrorMessage = "Custom")] public string StartsWith { get; set; }
            [EndsWithValidator(RegexPattern = "yz", ErrorMessage = "Custom")] public string EndsWith { get; set; }
            [TypeValidator(ValueType = typeof(int), ErrorMessage = "Custom")] public string Type { get; set; }
        }

        /// <summary>
        /// Most conditional validators name Check with PropertyValue true, so one flag turns them
        /// all on or off.
        /// </summary>
        private class ConditionalForm
        {
            public bool Check { get; set; }
            public string Mode { get; set; }
            [DateValidatorIf(PropertyName = nameof(Check), PropertyValue = true)] public string Date { get; set; }
            [EmailValidatorIf(PropertyName = nameof(Check), PropertyValue = true)] public string Email { get; set; }
            [NumberValidatorIf(PropertyName = nameof(Check), PropertyValue = true, NumberType = NumberTypes.Int)] public string Number { get; set; }
            [PersonNameValidatorIf(PropertyName = nameof(Check), PropertyValue = true)] public string PersonName { get; set; }
            [PhoneNumberValidatorIf(PropertyName = nameof(Check), PropertyValue = true)] public string PhoneNumber { get; set; }
            [RegexValidatorIf(PropertyName = nameof(Check), PropertyValue = true, RegexPattern = "^[0-9]+$")] public string Regex { get; set; }
            [StartsWithValidatorIf(PropertyName = nameof(Check), PropertyValue = true, RegexPattern = "ab")] public string StartsWith { get; set; }
            [EndsWithValidatorIf(PropertyName = nameof(Check), PropertyValue = true, RegexPattern = "yz")] public string EndsWith { get; set; }
            [TypeValidatorIf(PropertyName = nameof(Check), PropertyValue = true, ValueType = typeof(int))] public string Type { get; set; }
            /// <summary>
            /// A blank PropertyName names no property, and the test expects the value to pass
            /// unchecked.
            /// </summary>
            [EmailValidatorIf(PropertyName = " ", PropertyValue = true)] public string BlankCondition { get; set; }
            /// <summary>
            /// PropertyValue is left unset, so this validator runs while Mode is null and is
            /// skipped once Mode holds text such as "lenient".
            /// </summary>
            [EmailValidatorIf(PropertyName = nameof(Mode))] public string WhileModeIsNull { get; set; }
        }

        // As EditableDataModel.ValidateProperty does: the first error's message, or null when valid.
        private static string Validate(object instance, string propertyName, object value)
        {
            // The value is validated as given rather than read from the instance; the instance
            // still matters, because the conditional validators consult its other properties.
            var results = new List<ValidationResult>();
            return Validator.TryValidateProperty(value, new ValidationContext(instance) { MemberName = propertyName }, results)
                ? null : results.First().ErrorMessage;
        }

        /// <summary>
        /// Each row gives a property, a value that passes, one that fails and the default message;
        /// for the phone number, ten digits pass and nine fail.
        /// </summary>
        [Theory]
        [InlineData(nameof(Form.Date), "2024-01-31", "the day after", "Please enter a correct date.")]
        [InlineData(nameof(Form.Email), "ann@example.org", "ann@example", "Please enter a correct email address.")]
        [InlineData(nameof(Form.Number), "42", "4.2", "The value is not valid for this field.")]
        [InlineData(nameof(Form.PersonName), "Ann Lee", "Ann L33", "Invalid characters present.")]
        [InlineData(nameof(Form.PhoneNumber), "0123456789", "012345678", "Please enter a correct phone number.")]
        [InlineData(nameof(Form.Regex), "123", "12a", "Value is incorrect.")]
        [InlineData(nameof(Form.StartsWith), "abc", "cab", "Value is incorrect.")]
        [InlineData(nameof(Form.EndsWith), "xyz", "yzx", "Value is incorrect.")]
        [InlineData(nameof(Form.Type), "12", "twelve", "Value type mismatch. Expected: Int32")]
        public void FormatValidators_PassGoodTextAndNull_RejectBadTextWithDefaultOrSetMessage(string property, string good, string bad, string message)
        {
            Assert.Null(Validate(new Form(), property, good));
            // A null value passes every validator in the table.
            Assert.Null(Validate(new Form(), property, null));
            Assert.Equal(message, Validate(new Form(), property, bad));
            // Only the failing value is repeated on FormWithMessages, where the set ErrorMessage
            // replaces the default.
            Assert.Equal("Custom", Validate(new FormWithMessages(), property, bad));
        }

        [Fact]
        public void NumberValidator_WithHexStyle_AcceptsThePrefix_AndRejectsANumberTooLargeForItsType()
        {
            Assert.Null(Validate(new Form(), nameof(Form.HexByte), "0xFF"));
            Assert.Equal("The value is not valid for this field.", Validate(new Form(), nameof(Form.HexByte), "0x100"));
        }

        [Theory]
        [InlineData(nameof(ConditionalForm.Date), "the day after")]
        [InlineData(nameof(ConditionalForm.Email), "ann@example")]
        [InlineData(nameof(ConditionalForm.Number), "4.2")]
        [InlineData(nameof(ConditionalForm.PersonName), "Ann L33")]
        [InlineData(nameof(ConditionalForm.PhoneNumber), "012345678")]
        [InlineData(nameof(ConditionalForm.Regex), "12a")]
        [InlineData(nameof(ConditionalForm.StartsWith), "cab")]
        [InlineData(nameof(ConditionalForm.EndsWith), "yzx")]
        [InlineData(nameof(ConditionalForm.Type), "twelve")]
        public void ConditionalValidators_ValidateOnlyWhileTheNamedPropertyEqualsPropertyValue(string property, string bad)
        {
            // With Check false the invalid value passes; with Check true the same value fails, and
            // only the presence of an error is checked, not its text.
            Assert.Null(Validate(new ConditionalForm { Check = false }, property, bad));
            Assert.NotNull(Validate(new ConditionalForm { Check = true }, property, bad));
        }

        [Fact]
        public void ConditionalValidators_PassWithABlankPropertyName_AndCompareANullPropertyValue()
        {
            Assert.Null(Validate(new ConditionalForm(), nameof(ConditionalForm.BlankCondition), "ann@example"));
            // Mode is null here, matching the unset PropertyValue, so the invalid email is
            // reported.
            Assert.NotNull(Validate(new ConditionalForm(), nameof(ConditionalForm.WhileModeIsNull), "ann@example"));
            Assert.Null(Validate(new ConditionalForm { Mode = "lenient" }, nameof(ConditionalForm.WhileModeIsNull), "ann@example"));
        }
    }
}
