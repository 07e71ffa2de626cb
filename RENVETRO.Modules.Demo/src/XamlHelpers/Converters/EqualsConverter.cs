/*
 * Returns object.Equals(value, ConverterParameter). A parameter written as a XAML string matches
 * only a string value, never a number.
 */
using System.Windows.Data;

namespace RENVETRO.Modules.Demo.XamlHelpers.Converters;

public sealed class EqualsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return object.Equals(value, parameter);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
