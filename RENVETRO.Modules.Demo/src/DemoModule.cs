/*
 * Registers the module's pages with the container so that Prism region navigation can create them
 * by name. On initialization it links the tree's aggregator events to navigation requests and puts
 * DeviceTree into NavigationRegion. A selected tree item starts two navigations with the same Id,
 * so the menu and the brief info always show the same device. The subscriptions are made before
 * the tree is registered with its region, so the handlers are already in place whenever the tree
 * begins publishing.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using RENVETRO.Modules.Demo.Events;
using RENVETRO.Modules.Demo.ViewModels.MeterMenu;
using RENVETRO.Modules.Demo.Views;

namespace RENVETRO.Modules.Demo;

/// <summary>
/// The desktop program's module: its pages for navigation, the device tree in "NavigationRegion", and the hand-offs
/// of the tree: a selected device opens its side menu (Navigation, beside the tree) and its brief info in
/// "ContentRegion", adding a device opens CreateDevice, several selected devices open MultipleDeviceOperations.
/// </summary>
public class DemoModule(IRegionManager regionManager, IEventAggregator eventAggregator) : IModule
{
    public const string NavigationRegion = "NavigationRegion";
    public const string ContentRegion = "ContentRegion";

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // Each view is registered under its class name. That is the string that nameof(...) passes
        // to RequestNavigate below, so renaming a view class changes its navigation key.
        containerRegistry.RegisterForNavigation<Navigation>();
        containerRegistry.RegisterForNavigation<BriefInfo>();
        containerRegistry.RegisterForNavigation<CreateDevice>();
        containerRegistry.RegisterForNavigation<MultipleDeviceOperations>();
        containerRegistry.RegisterForNavigation<TransformerCorrections>();
        containerRegistry.RegisterForNavigation<DataLogs>();
        // MeterMenuView is the only view paired with a view model here, so Prism's view model
        // locator gives it MeterMenuViewModel whatever the naming convention would choose.
        containerRegistry.RegisterForNavigation<MeterMenuView, MeterMenuViewModel>();
        containerRegistry.RegisterForNavigation<DashboardView>();
        containerRegistry.RegisterForNavigation<CommunicationView>();
        containerRegistry.RegisterForNavigation<MeasurementsView>();
        containerRegistry.RegisterForNavigation<DataLoggingView>();
        containerRegistry.RegisterForNavigation<ResetDeviceLogsView>();
        containerRegistry.RegisterForNavigation<DatasetManagerView>();
        containerRegistry.RegisterForNavigation<CommissioningReportView>();
        containerRegistry.RegisterForNavigation<DeviceDiscoveryView>();
        containerRegistry.RegisterForNavigation<DiscoveredDevicesList>();
        containerRegistry.RegisterForNavigation<MeterInformation>();
        containerRegistry.RegisterForNavigation<MeterDetails>();
        containerRegistry.RegisterForNavigation<FirmwareUpdateView>();
        containerRegistry.RegisterForNavigation<LicenseView>();
        containerRegistry.RegisterForNavigation<PasswordManagerView>();
    }

    public void OnInitialized(IContainerProvider containerProvider)
    {
        HandOffTreeEvents();
        // Prism creates a DeviceTree and adds it once NavigationRegion exists, instead of the tree
        // being navigated to.
        regionManager.RegisterViewWithRegion(NavigationRegion, typeof(DeviceTree));
    }

    private void HandOffTreeEvents()
    {
        // PublisherThread runs the handler synchronously on the publishing thread. Passing true
        // keeps a strong reference to the lambda, which nothing else holds, so garbage collection
        // cannot silently drop the subscription; the two subscriptions below work the same way.
        eventAggregator.GetEvent<TreeItemSelectedEvent>().Subscribe(args =>
        {
            regionManager.RequestNavigate(NavigationRegion, nameof(Navigation), new NavigationParameters { { "Id", args.Id } });
            // "Mode" is set to BriefInfo's own name and sent along with the same Id as the menu
            // navigation.
            regionManager.RequestNavigate(ContentRegion, nameof(BriefInfo), new NavigationParameters { { "Mode", nameof(BriefInfo) }, { "Id", args.Id } });
        }, ThreadOption.PublisherThread, true);
        eventAggregator.GetEvent<InitAddingDeviceEvent>().Subscribe(args =>
            regionManager.RequestNavigate(ContentRegion, nameof(CreateDevice),
                new NavigationParameters { { "Id", args.Id }, { "ItemName", args.ItemName } }), ThreadOption.PublisherThread, true);
        eventAggregator.GetEvent<SeveralDevicesSelected>().Subscribe(args =>
            regionManager.RequestNavigate(ContentRegion, nameof(MultipleDeviceOperations),
                new NavigationParameters { { "SelectedItems", args.SelectedItems } }), ThreadOption.PublisherThread, true);
    }
}
