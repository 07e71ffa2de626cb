using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RENVETRO.Modules.Demo.XamlHelpers.Converters;

// ParameterNotSpecified -> returns Visibility.Visible when ANY of these values are true

// When ConverterParameter="Inverted" is set → returns Visibility.Collapsed when ANY boolean is true
public sealed class MultiBooleanOrToVisibilityConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // OR = any true => visible
        var visible = false;

        if (values is not null)
        {
            foreach (object v in values)
            {
                // Non-bool entries such as DependencyProperty.UnsetValue count as false, so
                // unresolved bindings never make the result visible.
                if (v is bool b && b)
                {
                    visible = true;
                    break;
                }
            }
        }

        // optional: parameter "Inverted" => visible when none true
        bool inverted = string.Equals(parameter?.ToString(), "Inverted", StringComparison.OrdinalIgnoreCase);

        if (inverted) 
        { 
            visible = !visible; 
        }

        return visible ? Visibility.Visible : Visibility.Collapsed;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
