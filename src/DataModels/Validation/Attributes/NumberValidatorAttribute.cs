/*
 * Rejects a string that does not parse as the chosen numeric type under the given NumberStyles.
 * ErrorMessage is used when set, otherwise a fixed message. Null and non-string values pass. The
 * parsed number is discarded, and any exception produces the failure result, such as a format
 * error or an OverflowException for "300" as Byte.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace Calvivan.Wpf.Core.DataModels.Validation.Attributes
{
   [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
   public class NumberValidatorAttribute : ValidationAttribute {
      const string VRESULT_INCORRECT_VALUE = "The value is not valid for this field.";

      /// <summary>
      /// Float and Single both parse with Single.Parse.
      /// </summary>
      public enum NumberTypes {
         Byte,
         UShort,
         UInt,
         ULong,
         SByte,
         Short,
         Int,
         Long,
         Single,
         Double,
         Float,
      }

      /// <summary>
      /// When left unset, NumberType is Byte and NumberStyle is NumberStyles.None, which allows
      /// digits only, so "-5" and " 5" fail.
      /// </summary>
      public NumberTypes NumberType { get; set; }
      public NumberStyles NumberStyle { get; set; }

      protected override ValidationResult IsValid(object value, ValidationContext validationContext) {
         if (value != null) {
            if (value is string valueString) {
               try {
                  // Hex parsing rejects prefixes, so after lowercasing every "0x" and "&h" is
                  // removed wherever it appears: "0xFF" becomes "ff".
                  if (NumberStyle.HasFlag(NumberStyles.AllowHexSpecifier))
                     valueString = valueString.ToLower().Replace("0x", "").Replace("&h", "");

                  // Parse without a format provider uses the current culture for separators and
                  // signs. Single and Double throw when given the hex flag, and the catch turns
                  // that into the failure result.
                  switch (NumberType) {
                     case NumberTypes.Byte:
                        Byte.Parse(valueString, NumberStyle);
                        break;
                     case NumberTypes.UShort:
                        UInt16.Parse(valueString, NumberStyle);
                        break;
                     case NumberTypes.UInt:
                        UInt32.Parse(valueString, NumberStyle);
                        break;
                     case NumberTypes.ULong:
                        UInt64.Parse(valueString, NumberStyle);
                        break;
                     case NumberTypes.SByte:
                        SByte.Parse(valueString, NumberStyle);
                        break;
                     case NumberTypes.Short:
                        Int16.Parse(valueString, NumberStyle);
                        break;
                     case NumberTypes.Int:
                        Int32.Parse(valueString, NumberStyle);
                        break;
                     case NumberTypes.Long:
                        Int64.Parse(valueString, NumberStyle);
                        break;
                     case NumberTypes.Single:
                        Single.Parse(valueString, NumberStyle);
                        break;
                     case NumberTypes.Double:
                        Double.Parse(valueString, NumberStyle);
                        break;
                     case NumberTypes.Float:
                        Single.Parse(valueString, NumberStyle);
                        break;
                     default:
                        break;
                  }
               } catch {
                  return new ValidationResult(!string.IsNullOrWhiteSpace(ErrorMessage) ? ErrorMessage : VRESULT_INCORRECT_VALUE);
               }
            }
         }

         return ValidationResult.Success;
      }
   }
}
