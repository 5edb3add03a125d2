/*
 * Rejects a string that Convert.ToDateTime cannot parse. ErrorMessage is used when set, otherwise
 * a fixed message. Null and non-string values always pass.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Calvivan.Wpf.Core.DataModels.Validation.Attributes
{
   [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
   public class DateValidatorAttribute : ValidationAttribute {
      const string VRESULT_INCORRECT_DATE = "Please enter a correct date.";

      protected override ValidationResult IsValid(object value, ValidationContext validationContext) {
         if (value != null) {
            if (value is string valueString) {
               try {
                  // The parsed date is discarded, since only a thrown exception matters. Parsing
                  // follows the current culture, and an empty string fails.
                  Convert.ToDateTime(valueString);
               } catch {
                  return new ValidationResult(!string.IsNullOrWhiteSpace(ErrorMessage) ? ErrorMessage : VRESULT_INCORRECT_DATE);
               }
            }
         }

         return ValidationResult.Success;
      }
   }
}
