using Prism.Mvvm;

namespace RENVETRO.Modules.Demo.ViewModels.ResetDeviceLogs;

/// <summary>
/// A reset section listing its items; ResetSectionTemplateSelector gives it the with-children template.
/// </summary>
public class ResetSectionWithChildrenViewModel : BindableBase
{
}
