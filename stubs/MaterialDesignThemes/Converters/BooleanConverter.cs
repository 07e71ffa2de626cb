// Stands in for MaterialDesignThemes.Wpf.Converters.BooleanConverter<T> (MaterialDesignThemes package, which cannot be
// had here): only the members the code uses.
using System.Globalization;
using System.Windows.Data;

namespace MaterialDesignThemes.Wpf.Converters;

/// <summary>
/// Maps true to <see cref="TrueValue"/> and anything else to <see cref="FalseValue"/>; back, a value equal to
/// <see cref="TrueValue"/> gives true.
/// </summary>
public class BooleanConverter<T>(T trueValue, T falseValue) : IValueConverter
{
    public T TrueValue { get; set; } = trueValue;

    public T FalseValue { get; set; } = falseValue;

    public virtual object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is true ? TrueValue : FalseValue;

    public virtual object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is T typed && EqualityComparer<T>.Default.Equals(typed, TrueValue);
}
