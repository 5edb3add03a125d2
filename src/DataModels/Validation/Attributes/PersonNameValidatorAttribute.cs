/*
 * Accepts a string made only of ASCII letters and whitespace, at least one character long. "Ann
 * Lee" passes, while "O'Neil" and the empty string fail. Null and non-string values pass, and
 * ErrorMessage replaces the fixed message when set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace Calvivan.Wpf.Core.DataModels.Validation.Attributes
{
   [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
   public class PersonNameValidatorAttribute : ValidationAttribute {
      const string VRESULT_INCORRECT_NAME = "Invalid characters present.";
      const string REGEX_NAME = @"^[A-Za-z\s]+$";

      protected override ValidationResult IsValid(object value, ValidationContext validationContext) {
         if (value != null) {
            if (value is string valueString && !Regex.IsMatch(valueString, REGEX_NAME))
               return new ValidationResult(!string.IsNullOrWhiteSpace(ErrorMessage) ? ErrorMessage : VRESULT_INCORRECT_NAME);
         }

         return ValidationResult.Success;
      }
   }
}
