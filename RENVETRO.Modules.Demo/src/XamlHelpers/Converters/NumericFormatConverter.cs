/*
 * Picks one end of a two-double (min, max) tuple, chosen by the converter parameter. Any other
 * value shape yields Binding.DoNothing, and ConvertBack never writes back.
 */
using System.Data;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Data;

namespace RENVETRO.Modules.Demo.XamlHelpers.Converters;

public class NumericFormatConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not ITuple { Length: 2 } tuple || 
            tuple[0] is not double || 
            tuple[1] is not double)
        {
            return Binding.DoNothing;
        }
        (double min, double max) tupleValue = ((double min, double max))value!;
        // For (0.5, 10.0), "max" returns 10.0. Any parameter text other than "min" or "max" throws
        // InvalidExpressionException.
        return parameter.ToString() switch
        {
            "min" => tupleValue.min,
            "max" => tupleValue.max,
            _ => throw new InvalidExpressionException()
        };
    }

    public object ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}
