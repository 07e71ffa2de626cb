/*
 * Inverts the usual bool-to-Visibility mapping by passing Collapsed as the true value and Visible
 * as the false value to the MaterialDesign BooleanConverter base.
 */
using MaterialDesignThemes.Wpf.Converters;
using System.Windows;
using System.Windows.Data;

namespace RENVETRO.Modules.Demo.XamlHelpers.Converters;

public class BooleanToVisibilityReverseConverter() : BooleanConverter<Visibility>(Visibility.Collapsed, Visibility.Visible)
{
    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // A null result from the base becomes Binding.DoNothing, which leaves the target property
        // unchanged.
        return base.Convert(value, targetType, parameter, culture) ?? Binding.DoNothing;
    }

    public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
