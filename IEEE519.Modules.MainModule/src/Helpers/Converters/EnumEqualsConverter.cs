/*
 * Returns true when the bound value's ToString text equals the string converter parameter exactly
 * and case-sensitively; ConvertBack leaves the source unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace IEEE519.Modules.MainModule.Helpers.Converters
{
	public sealed class EnumEqualsConverter : IValueConverter
	{
		public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
		{
			// A null value or a parameter that is not a string gives false.
			if (value is null || parameter is not string s)
				return false;

			return string.Equals(
				value.ToString(),
				s,
				StringComparison.Ordinal);
		}

		public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
			=> Binding.DoNothing;
	}
}
