using Prism.Mvvm;

namespace RENVETRO.Modules.Demo.ViewModels.MeterMenu;

/// <summary>
/// The meter fly-out menu: expanded, it shows its groups' items in place; collapsed, a group's items open in a pop-up.
/// </summary>
public class MeterMenuViewModel : BindableBase
{
    private bool _isMenuExpanded;

    public bool IsMenuExpanded
    {
        get => _isMenuExpanded;
        set => SetProperty(ref _isMenuExpanded, value);
    }
}
