/*
 * Runs the inherited type check only when another property of the validated object currently
 * equals PropertyValue; in every other case, including a blank PropertyName, the value passes.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Calvivan.Wpf.Core.DataModels.Validation.Attributes
{
    // To validate a type of a given value, after placing the ValidationAttribute attribute on a property.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class TypeValidatorIfAttribute : TypeValidatorAttribute
    {
        public string PropertyName { get; set; }
        public object PropertyValue { get; set; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (!string.IsNullOrWhiteSpace(PropertyName))
            {
                // The property is looked up by name on the validated object's runtime type and
                // read from that same instance.
                object valueOfSharedProperty = validationContext.ObjectType.GetProperty(this.PropertyName).GetValue(validationContext.ObjectInstance, null);
                // Static Equals treats two nulls as equal and compares boxed values by value, so a
                // PropertyValue of true matches a property that is true.
                if (Equals(PropertyValue, valueOfSharedProperty)) return base.IsValid(value, validationContext);
            }
            return ValidationResult.Success;
        }
    }
}
