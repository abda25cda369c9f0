/*
 * Upper-cases string values with ToUpper, which uses the current culture rather than the culture
 * argument; other values pass through unchanged, and ConvertBack returns null.
 */
using System;
using System.Windows.Data;

namespace AlvaNex.Class.Converters
{
	public class StringToUpperConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null || !(value is string))
				return value;
			else
				return ((string)value).ToUpper();
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
