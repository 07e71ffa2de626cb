/*
 * Chooses how a MeterPropertyViewModel is edited or shown from its ControlMetaType. Each template
 * is a settable property, so markup assigns the templates. The selector returns whichever template
 * matches the item's Type. A template left unassigned makes the selector return null for that
 * type.
 */
using System.Windows;
using System.Windows.Controls;
using RENVETRO.Modules.Demo.ViewModels;

namespace RENVETRO.Modules.Demo.XamlHelpers;

public class PropertyDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate? CheckBoxTemplate { get; set; }
    public DataTemplate? EnumComboBoxTemplate { get; set; }
    public DataTemplate? TextBoxTemplate { get; set; }
    public DataTemplate? ReadOnlyTemplate { get; set; }
    public DataTemplate? IpAddressTemplate { get; set; }
    public DataTemplate? VersionTemplate { get; set; }
    public DataTemplate? NumericTemplate { get; set; }
    public DataTemplate? TimeStampTemplate { get; set; }

    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        // The item must be a MeterPropertyViewModel; an item of any other type makes this cast
        // throw.
        var propertyViewModel = (MeterPropertyViewModel)item;
        // Integer uses the numeric template. Any type not listed here falls back to the read-only
        // template.
        return propertyViewModel.Type switch
        {
            ControlMetaType.Boolean => CheckBoxTemplate,
            ControlMetaType.Enum => EnumComboBoxTemplate,
            ControlMetaType.Integer => NumericTemplate,
            ControlMetaType.String => TextBoxTemplate,
            ControlMetaType.IpAddress => IpAddressTemplate,
            ControlMetaType.Version => VersionTemplate,
            ControlMetaType.TimeStamp => TimeStampTemplate,
            _ => ReadOnlyTemplate
        };
    }
}
