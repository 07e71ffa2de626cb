/*
 * Picks a SolidColorBrush by whether the bound value is null, reading both colours from a
 * parameter written as "nullColor|nonNullColor".
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace RENVETRO.Modules.Demo.XamlHelpers.Converters;

public class NullToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Exactly one '|' is required. A missing parameter splits into a single element, so
        // DoNothing is returned.
        string[] colorValues = (parameter?.ToString() ?? string.Empty).Split('|');

        if (colorValues.Length != 2)
        {
            return Binding.DoNothing;
        }
        
        string nullColor = colorValues[0];
        string nonNullColor = colorValues[1];

        // A colour string that ColorConverter cannot turn into a Color lands in the catch and
        // yields DoNothing rather than failing the binding.
        try
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(value is null ? nullColor : nonNullColor));
        }
        catch (Exception)
        {
            return Binding.DoNothing;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
