// Stands in for Prism.Mvvm.ViewModelLocator of the Prism.Wpf package, which cannot be had here: only the members the
// code calls, and the XAML namespace the views name (xmlns:prism="http://prismlibrary.com/").
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Mvvm;

/// <summary>
/// AutoWireViewModel="True" on a view sets its DataContext to its view-model (see ViewModelLocationProvider) as soon
/// as the property is set, that is during InitializeComponent.
/// </summary>
public static class ViewModelLocator
{
    public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
        "AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator), new PropertyMetadata(null, OnAutoWireViewModelChanged));

    public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);

    public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

    private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if ((bool?)e.NewValue == true)
            Wire(d);
    }

    private static void Wire(object view)
        => ViewModelLocationProvider.AutoWireViewModelChanged(view, (v, viewModel) => ((FrameworkElement)v).DataContext = viewModel);

    /// <summary>
    /// Views made by navigation, regions and dialogs are wired unless their XAML says otherwise or gave a DataContext.
    /// </summary>
    internal static object WireIfUnset(object view)
    {
        if (view is FrameworkElement { DataContext: null } element && GetAutoWireViewModel(element) is null)
            Wire(element);
        return view;
    }
}
