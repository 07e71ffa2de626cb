using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;
using Renvetro.Utils;

namespace RENVETRO.Modules.Demo.XamlHelpers.Converters;

public class BaudRateConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        var baudNumber = SerialPortMapping.ConvertBaudRateToNumber(value);
        // A null mapping leaves the target unchanged instead of showing text; for example, a
        // mapped 9600 is shown as "9600 bps".
        return baudNumber is null ? Binding.DoNothing : $"{baudNumber} bps";
    }

    public object ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not string str || string.IsNullOrWhiteSpace(str)) return Binding.DoNothing;

        // All non-digits are removed first, so "9600 bps" parses as 9600; on a failed parse
        // baudNumber is 0 and is still passed to the mapping, which takes a boxed int.
        int.TryParse(Regex.Replace(str, @"\D", ""), out var baudNumber);
        var baudRate = SerialPortMapping.ConvertNumberToBaudRate(baudNumber);
        return baudRate ?? Binding.DoNothing;
    }
}
