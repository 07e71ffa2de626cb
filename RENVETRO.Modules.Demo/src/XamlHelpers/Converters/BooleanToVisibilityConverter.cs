/*
 * Turns a bool into Visibility, with the parameter "Inverted" (any case) flipping the result. The
 * base class maps true to Visible and false to Collapsed, as set in the constructor. The converter
 * cannot convert back.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using MaterialDesignThemes.Wpf.Converters;

namespace RENVETRO.Modules.Demo.XamlHelpers.Converters;

public class BooleanToVisibilityConverter : BooleanConverter<Visibility>
{
    public BooleanToVisibilityConverter()
        : base(Visibility.Visible, Visibility.Collapsed)
    {
    }

    public override object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        // Traces: true with no parameter gives false==false, so Visible; false gives Collapsed.
        // With "Inverted", true gives true==false, so Collapsed. A null or non-bool value counts
        // as not false, so it shows without Inverted and hides with it.
        var isVisible = string.Equals(parameter?.ToString(), "Inverted", StringComparison.OrdinalIgnoreCase) ==
                        (value is bool b && !b);
        return base.Convert(isVisible, targetType, parameter, culture) ?? Binding.DoNothing;
    }

    public override object ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
