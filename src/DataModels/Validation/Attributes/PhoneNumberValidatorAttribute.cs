/*
 * Accepts a string of exactly ten digits with nothing else. "0123456789" passes, while
 * "012-345-6789" and nine digits fail. Null and non-string values pass, and ErrorMessage replaces
 * the fixed message when set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace Calvivan.Wpf.Core.DataModels.Validation.Attributes
{
   [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
   public class PhoneNumberValidatorAttribute : ValidationAttribute {
      const string VRESULT_INCORRECT_PHONE_NUMBER = "Please enter a correct phone number.";
      const string REGEX_PHONE_NUMBER = @"^\d{10}$";

      protected override ValidationResult IsValid(object value, ValidationContext validationContext) {
         if (value != null) {
            if (value is string valueString && !Regex.IsMatch(valueString, REGEX_PHONE_NUMBER))
               return new ValidationResult(!string.IsNullOrWhiteSpace(ErrorMessage) ? ErrorMessage : VRESULT_INCORRECT_PHONE_NUMBER);
         }

         return ValidationResult.Success;
      }
   }
}
