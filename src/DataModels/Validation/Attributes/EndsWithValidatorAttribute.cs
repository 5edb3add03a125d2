/*
 * Rejects a string whose end does not match RegexPattern, using ErrorMessage when set. Null and
 * non-string values pass.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace Calvivan.Wpf.Core.DataModels.Validation.Attributes
{
   [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
   public class EndsWithValidatorAttribute : ValidationAttribute {
      const string VRESULT_INCORRECT_VALUE = "Value is incorrect.";

      public string RegexPattern { get; set; }

      protected override ValidationResult IsValid(object value, ValidationContext validationContext) {
         if (value != null) {
            // The pattern is wrapped as ^(.*)(pattern)$, so with pattern \.com the value site.com
            // passes and site.org fails. A null pattern leaves an empty group, and any single-line
            // string passes.
            if (value is string valueString && !Regex.IsMatch(valueString, @"^(.*)(" + RegexPattern + @")$"))
               return new ValidationResult(!string.IsNullOrWhiteSpace(ErrorMessage) ? ErrorMessage : VRESULT_INCORRECT_VALUE);
         }

         return ValidationResult.Success;
      }
   }
}
