/*
 * Finds a DataTemplate for a meter property view model in TemplatesResourceDictionary by the
 * property's Type string. When there is no match, it falls back to "Label" for read-only
 * properties and "String" for all others.
 */
using System.Windows;
using System.Windows.Controls;
using RENVETRO.DataModels.Config;
using RENVETRO.Modules.Demo.ViewModels.MeterProperties;

namespace RENVETRO.Modules.Demo.XamlHelpers.TemplateSelectors;

public class PropertyDataTemplateSelector : DataTemplateSelector
{
    public ResourceDictionary? TemplatesResourceDictionary { get; set; }

    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        if (item is not MeterPropertyViewModelBase property)
        {
            return null;
        }
        
        DataTemplate? template = TryGetDataTemplateByKey(property.Type);

        // For example, a ReadOnly property with no template for its Type gets "Label". Any other
        // ReadWrite value gets "String".
        return template ?? TryGetDataTemplateByKey(property.RW == ReadWrite.ReadOnly ? "Label" : "String");
    }

    private DataTemplate? TryGetDataTemplateByKey(string key)
    {
        // Null results when the dictionary is unset, the key is absent or the entry is not a
        // DataTemplate.
        return TemplatesResourceDictionary?[key] as DataTemplate;
    }
}
