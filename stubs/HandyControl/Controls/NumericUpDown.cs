// Stands in for HandyControl.Controls.NumericUpDown of the HandyControl package, which cannot be had here: only the
// members the code calls. Its default template (Themes/Generic.xaml) is a text box with up and down buttons.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HandyControl.Controls;

/// <summary>
/// A number kept within [<see cref="Minimum"/>, <see cref="Maximum"/>]; <see cref="IncreaseCommand"/> and
/// <see cref="DecreaseCommand"/> step it by <see cref="Increment"/>.
/// </summary>
public class NumericUpDown : Control
{
    public static readonly RoutedCommand IncreaseCommand = new(nameof(IncreaseCommand), typeof(NumericUpDown));
    public static readonly RoutedCommand DecreaseCommand = new(nameof(DecreaseCommand), typeof(NumericUpDown));

    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(double), typeof(NumericUpDown),
        new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceValue));

    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
        nameof(Minimum), typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MinValue, OnRangeChanged));

    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
        nameof(Maximum), typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MaxValue, OnRangeChanged));

    public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
        nameof(Increment), typeof(double), typeof(NumericUpDown), new PropertyMetadata(1d));

    static NumericUpDown()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
    }

    public NumericUpDown()
    {
        CommandBindings.Add(new CommandBinding(IncreaseCommand, (_, _) => Value += Increment));
        CommandBindings.Add(new CommandBinding(DecreaseCommand, (_, _) => Value -= Increment));
    }

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public double Minimum
    {
        get => (double)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public double Maximum
    {
        get => (double)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    public double Increment
    {
        get => (double)GetValue(IncrementProperty);
        set => SetValue(IncrementProperty, value);
    }

    private static object CoerceValue(DependencyObject d, object baseValue)
    {
        var control = (NumericUpDown)d;
        return Math.Max(control.Minimum, Math.Min(control.Maximum, (double)baseValue));
    }

    private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => d.CoerceValue(ValueProperty);
}
