/*
 * Applies the ends-with check only while the object's property named by PropertyName equals
 * PropertyValue. With no PropertyName, or a differing value, the field passes unchecked.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Calvivan.Wpf.Core.DataModels.Validation.Attributes
{
   [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
   public class EndsWithValidatorIfAttribute : EndsWithValidatorAttribute {
      public string PropertyName { get; set; }
      public object PropertyValue { get; set; }

      protected override ValidationResult IsValid(object value, ValidationContext validationContext) {
         if (!string.IsNullOrWhiteSpace(PropertyName)) {
            // The comparison uses object.Equals, so the value types must match as well: a bool
            // true does not match the string "True".
            object dependentValue = validationContext.ObjectType.GetProperty(PropertyName).GetValue(validationContext.ObjectInstance, null);
            if (Equals(PropertyValue, dependentValue))
               return base.IsValid(value, validationContext);
         }

         return ValidationResult.Success;
      }
   }
}
