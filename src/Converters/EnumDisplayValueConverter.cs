/*
 * Turns enum values into display values for bindings, with the converter parameter choosing what
 * is shown. Values that are not enums pass through unchanged, and conversion runs in one direction
 * only.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Calvivan.Wpf.Core.Converters
{
	public class EnumDisplayValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is Enum baseValue)
			{
				// Reads the DescriptionAttribute on the enum field whose name matches the value;
				// the result is null when none is declared, or when no field has that name (combined
				// flags, an undefined number).
				DescriptionAttribute displayAttribute = baseValue.GetType().GetField(baseValue.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
				switch (parameter?.ToString())
				{
					case "Description":
						if (displayAttribute == null) return value.ToString();
						else return displayAttribute.Description;
					case "Value":
						// Returns the number behind the value in the enum's underlying type, e.g.
						// a byte-backed member 3 becomes the byte 3.
						return System.Convert.ChangeType(baseValue, Enum.GetUnderlyingType(baseValue.GetType()));
					default:
						return value.ToString();
				}
			}
			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
