/*
 * Gives ResetSectionWithoutChildrenViewModel items WithoutChildrenTemplate, or
 * WithChildrenTemplate when that is unset. Every other item, null included, gets
 * WithChildrenTemplate.
 */
using System.Windows;
using System.Windows.Controls;

using RENVETRO.Modules.Demo.ViewModels.ResetDeviceLogs;

namespace RENVETRO.Modules.Demo.XamlHelpers.TemplateSelectors;

public class ResetSectionTemplateSelector : DataTemplateSelector
{
    public DataTemplate? WithChildrenTemplate { get; set; }
    public DataTemplate? WithoutChildrenTemplate { get; set; }

    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        return item is ResetSectionWithoutChildrenViewModel ? WithoutChildrenTemplate ?? WithChildrenTemplate : WithChildrenTemplate;
    }
}
