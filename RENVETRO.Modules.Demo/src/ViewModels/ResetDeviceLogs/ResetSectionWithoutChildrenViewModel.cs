using Prism.Mvvm;

namespace RENVETRO.Modules.Demo.ViewModels.ResetDeviceLogs;

/// <summary>
/// A reset section shown as one entry; ResetSectionTemplateSelector gives it the without-children template.
/// </summary>
public class ResetSectionWithoutChildrenViewModel : BindableBase
{
}
