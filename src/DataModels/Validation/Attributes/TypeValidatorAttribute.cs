/*
 * Accepts a value when Convert.ChangeType can turn it into ValueType and rejects it otherwise; a
 * null value always passes.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Calvivan.Wpf.Core.DataModels.Validation.Attributes
{
    // To validate a type of a given value, after placing the ValidationAttribute attribute on a property.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class TypeValidatorAttribute : ValidationAttribute
    {
        private const string VRESULT_INCORRECT_TYPE = @"Value type mismatch. Expected: {0}";
        public Type ValueType { get; set; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            try
            {
                // The converted result is discarded and only whether the conversion throws
                // matters, so "12" with ValueType int passes while "abc" fails.
                if (value != null) Convert.ChangeType(value, ValueType);
            }
            catch
            {
                // A non-blank ErrorMessage replaces the default text, which names ValueType, e.g.
                // "Expected: Int32".
                return new ValidationResult(!string.IsNullOrWhiteSpace(ErrorMessage) ? ErrorMessage : string.Format(VRESULT_INCORRECT_TYPE, ValueType.Name));
            }
            return ValidationResult.Success;
        }
    }
}
