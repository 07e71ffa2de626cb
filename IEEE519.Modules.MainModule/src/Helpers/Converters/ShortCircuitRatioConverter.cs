/*
 * Formats a nullable double ratio as display text in one direction only, so a binding that writes
 * back gets an exception.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Xaml;
using Renvetro.Utils;

namespace IEEE519.Modules.MainModule.Helpers.Converters;

public class ShortCircuitRatioConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		return Format(value as double?, culture);
	}
	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new XamlException("This value should not be set from view");
	}
	public static string Format(double? value, CultureInfo? culture)
	{
		culture ??= CultureInfo.CurrentCulture;

		// Missing, NaN or infinite values show as an empty string.
		if (!value.HasValue || double.IsNaN(value.Value) || double.IsInfinity(value.Value))
			return string.Empty;

		double v = value.Value;

		if (v == 0.0)
			return "0";

		// Magnitudes below 0.001 use exponent form, so 0.00012 gives 1.2e-4; others keep up to
		// three decimals, so 12.34567 gives 12.346.
		string format = Math.Abs(v) < 0.001 ? "0.##e-0" : "0.###";

		return v.ToString(format, culture);
	}
}
