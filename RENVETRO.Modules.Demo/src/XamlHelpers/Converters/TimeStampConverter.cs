using System.Globalization;
using System.Windows.Data;

namespace RENVETRO.Modules.Demo.XamlHelpers.Converters;

public class TimeStampConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        var timeSpan = (value as TimeSpan?).GetValueOrDefault();
        // A missing or non-TimeSpan value becomes zero, so it shows as the Unix epoch.
        return DateTime.UnixEpoch + timeSpan;
    }

    public object ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not DateTime dateTime)
            return TimeSpan.Zero;

        // The span since the Unix epoch, the inverse of Convert; the epoch plus 1 day and 2 hours
        // converts back to 1 day and 2 hours.
        return dateTime - DateTime.UnixEpoch;
    }
}
