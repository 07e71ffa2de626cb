/*
 * A user control that adds a string Unit property next to its XAML-defined content. Unit is a
 * dependency property, so markup can set or bind it, and it is null until assigned.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENVETRO.Modules.Demo.XamlHelpers;

public partial class AdornedLabel : UserControl
{
    public static readonly DependencyProperty UnitProperty = DependencyProperty.Register(
        nameof(Unit),
        typeof(string),
        typeof(AdornedLabel), new PropertyMetadata(default(string))
        );
    public string Unit
    {
        get => (string)GetValue(UnitProperty);
        set => SetValue(UnitProperty, value);
    }

    public AdornedLabel()
    {
        InitializeComponent();
    }
}
