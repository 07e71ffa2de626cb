using System.Collections.ObjectModel;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using RENVETRO.Services.Interfaces.MenuService;

namespace RENVETRO.Modules.Demo.ViewModels.MeterMenu;

/// <summary>
/// The meter fly-out menu: expanded, it shows its groups' items in place; collapsed, a group's items open in a pop-up.
/// An item shows its view in "ContentRegion" for the device the menu was opened with ("Id").
/// </summary>
public class MeterMenuViewModel : BindableBase, INavigationAware
{
    private readonly IRegionManager _regionManager;
    private bool _isMenuExpanded;

    public MeterMenuViewModel(IRegionManager regionManager)
    {
        _regionManager = regionManager;
        NavigateCommand = new DelegateCommand<MenuItemDefinition>(NavigateTo);
    }

    public bool IsMenuExpanded
    {
        get => _isMenuExpanded;
        set => SetProperty(ref _isMenuExpanded, value);
    }

    public int DeviceId { get; private set; }

    public ObservableCollection<MenuGroupViewModel> MenuGroups { get; } = [];

    /// <summary>
    /// Shows the item's view; an item without a view name does nothing.
    /// </summary>
    public DelegateCommand<MenuItemDefinition> NavigateCommand { get; }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        DeviceId = navigationContext.Parameters.GetValue<int>("Id");
    }

    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    private void NavigateTo(MenuItemDefinition item)
    {
        if (string.IsNullOrWhiteSpace(item?.ViewName)) return;

        _regionManager.RequestNavigate(DemoModule.ContentRegion, item.ViewName,
            new NavigationParameters { { "Mode", item.ViewMode }, { "Id", DeviceId } });
    }
}
