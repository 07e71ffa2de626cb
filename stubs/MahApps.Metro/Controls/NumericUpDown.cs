// Stands in for MahApps.Metro.Controls.NumericUpDown (MahApps.Metro package, which cannot be had here): only the
// members the code and its XAML use. A number box with up and down buttons.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace MahApps.Metro.Controls;

/// <summary>
/// <see cref="Value"/> is kept within <see cref="Minimum"/> and <see cref="Maximum"/>; the typed text is taken when
/// the box loses focus, a button steps the value by one.
/// </summary>
public class NumericUpDown : Control
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(double?), typeof(NumericUpDown),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceValue));

    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
        nameof(Minimum), typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MinValue, OnLimitChanged));

    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
        nameof(Maximum), typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MaxValue, OnLimitChanged));

    /// <summary>
    /// _root holds the parts built in the constructor and is the control's only visual child, so
    /// this stub never draws a Template set on it, unlike MahApps, whose NumericUpDown renders its
    /// control template.
    /// </summary>
    private readonly DockPanel _root = new();

    public NumericUpDown()
    {
        var text = new TextBox();
        text.SetBinding(TextBox.TextProperty, new Binding(nameof(Value))
        {
            Source = this,
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
            ConverterCulture = CultureInfo.CurrentCulture
        });
        var up = new RepeatButton { Content = "\u25B2" };
        // The buttons always step by one, while MahApps steps by its Interval property, which
        // defaults to one.
        up.Click += (_, _) => Value = (Value ?? 0) + 1;
        var down = new RepeatButton { Content = "\u25BC" };
        down.Click += (_, _) => Value = (Value ?? 0) - 1;
        DockPanel.SetDock(up, Dock.Right);
        DockPanel.SetDock(down, Dock.Right);
        _root.Children.Add(up);
        _root.Children.Add(down);
        _root.Children.Add(text);
        AddVisualChild(_root);
    }

    public double? Value
    {
        get => (double?)GetValue(ValueProperty);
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

    private static object? CoerceValue(DependencyObject d, object? baseValue)
    {
        var box = (NumericUpDown)d;
        return baseValue is double value ? Math.Clamp(value, box.Minimum, Math.Max(box.Minimum, box.Maximum)) : baseValue;
    }

    private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => d.CoerceValue(ValueProperty);

    protected override int VisualChildrenCount => 1;

    protected override Visual GetVisualChild(int index) => _root;

    protected override Size MeasureOverride(Size constraint)
    {
        _root.Measure(constraint);
        return _root.DesiredSize;
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _root.Arrange(new Rect(arrangeBounds));
        return arrangeBounds;
    }
}
