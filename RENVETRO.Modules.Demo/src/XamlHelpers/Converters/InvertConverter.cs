/*
 * Negates a bool in both directions. Any non-bool value returns Binding.DoNothing, which leaves
 * the target unchanged.
 */
using System.Globalization;
using System.Windows.Data;

namespace RENVETRO.Modules.Demo.XamlHelpers.Converters;

public class InvertConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is bool b ? !b : Binding.DoNothing;
    }

    public object ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is bool b ? !b : Binding.DoNothing;
    }
}
