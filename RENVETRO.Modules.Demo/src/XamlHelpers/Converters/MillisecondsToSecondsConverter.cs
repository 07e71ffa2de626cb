/*
 * Shows an int millisecond value as a whole-second string and parses it back, keeping one second
 * as the floor in both directions.
 */
using System.Globalization;
using System.Windows.Data;

namespace RENVETRO.Modules.Demo.XamlHelpers.Converters;

// Converts between an Int32 millisecond value and a whole-second display string.
public sealed class MillisecondsToSecondsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is int ms)
        {
            // Halves round away from zero: 1499 ms gives 1 and 1500 ms gives 2. 400 ms rounds to 0
            // and is raised to 1 below.
            var seconds = (int)System.Math.Round(ms / 1000.0, MidpointRounding.AwayFromZero);
            
            if (seconds < 1)
            {
                seconds = 1;
            }

            return seconds.ToString(CultureInfo.InvariantCulture);
        }

        // Any value that is not an int, including null, shows as an empty string.
        return string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string s && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int seconds))
        {
            // checked throws OverflowException for inputs above int.MaxValue / 1000. Results under
            // one second, including 0 and negatives, become 1000.
            int ms = checked(seconds * 1000);
            return ms < 1000 ? 1000 : ms;
        }

        return Binding.DoNothing;
    }
}
