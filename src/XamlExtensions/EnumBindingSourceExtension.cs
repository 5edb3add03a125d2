/*
 * Supplies XAML with an array of EnumerationMember objects, one for each value of a chosen enum
 * type. Each member pairs the value with its Description attribute text, or with its name when it
 * has none. EnumType is set through the property or the constructor and is checked there, and
 * ProvideValue reads it when the markup is evaluated.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;

namespace Calvivan.Wpf.Core.XamlExtensions
{
    public class EnumBindingSourceExtension : MarkupExtension
    {
        private Type _enumType;
        public Type EnumType
        {
            get { return _enumType; }
            set
            {
                // Setting the same type again is skipped, and null is accepted here but rejected
                // later in ProvideValue.
                if (value != _enumType)
                {
                    if (null != value)
                    {
                        // A nullable enum is checked by its underlying type, so Nullable<T> of an
                        // enum passes.
                        Type enumType = Nullable.GetUnderlyingType(value) ?? value;
                        if (enumType.IsEnum == false)
                            throw new ArgumentException("Type must be an Enum.");
                    }
                    _enumType = value;
                }
            }
        }

        public EnumBindingSourceExtension() { }
        public EnumBindingSourceExtension(Type enumType)
        {
            EnumType = enumType;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_enumType == null)
                throw new InvalidOperationException("The EnumType must be specified.");

            // A nullable enum type lists the members of its enum
            return Enum.GetValues(Nullable.GetUnderlyingType(_enumType) ?? _enumType)
                .Cast<object>()
                .Select(enumValue => new EnumerationMember
                {
                    Value = enumValue,
                    Description = GetEnumDescription(enumValue)
                })
                .ToArray();
        }

        private string GetEnumDescription(object enumValue)
        {
            string retString = enumValue.ToString();

            // The values come from Enum.GetValues, so each ToString names a declared field, and
            // inherited attributes are not searched.
            if (enumValue.GetType().GetField(enumValue.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() is DescriptionAttribute descriptionAttribute)
            {
                retString = descriptionAttribute.Description;
            }

            return retString;
        }
    }

    public class EnumerationMember
    {
        public string Description { get; set; }
        public object Value { get; set; }
        /// <summary>
        /// Shows the value's name, not its description.
        /// </summary>
        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
