/*
 * Shows an element only when the bound CommunicationTypes value is one of the names listed in the
 * converter parameter. A non-enum value or a non-string parameter gives Collapsed.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using RENVETRO.DataModels.Config;

namespace RENVETRO.Modules.Demo.XamlHelpers.Converters;

public class CommunicationTypeToVisibilityConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not CommunicationTypes enumValue ||
            parameter is not string parameterString)
        {
            return Visibility.Collapsed;
        }

        // The parameter is a comma-separated list, and each entry is trimmed. With "X, Y", a value
        // whose name is exactly X or Y is Visible. The match is case-sensitive.
        return parameterString
                    .Split(',')
                    .Any(type => enumValue.ToString() == type.Trim())
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    public object ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
