/*
 * Collapses the target when the bound value is null and shows it for any other value, false and
 * empty strings included.
 */
using System.Windows;
using System.Windows.Data;

namespace RENVETRO.Modules.Demo.XamlHelpers.Converters;

public class NullToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return value is null ? Visibility.Collapsed : Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
