/*
 * Data-annotation attribute that rejects string values not shaped like an email address, and
 * accepts null and non-string values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace Calvivan.Wpf.Core.DataModels.Validation.Attributes
{
   [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
   public class EmailValidatorAttribute : ValidationAttribute {
      const string VRESULT_INCORRECT_EMAIL = "Please enter a correct email address.";
      const string REGEX_EMAIL = @"^[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,6}$";

      protected override ValidationResult IsValid(object value, ValidationContext validationContext) {
         if (value != null) {
            // A non-blank ErrorMessage set on the attribute replaces the default text.
            if (value is string valueString && !Regex.IsMatch(valueString, REGEX_EMAIL))
               return new ValidationResult(!string.IsNullOrWhiteSpace(ErrorMessage) ? ErrorMessage : VRESULT_INCORRECT_EMAIL);
         }

         return ValidationResult.Success;
      }
   }
}
