/*
 * Shows the names of the tree items chosen for a multi-device operation. On navigation it reads
 * the "SelectedItems" list from the parameters and replaces SelectedDevices with each item's
 * DisplayMember. It defines no commands or events and does nothing when navigated away from.
 */
using System.Collections.ObjectModel;
using RENVETRO.Core.Mvvm;
using System.Threading.Tasks;
using ModbusProvider = RENVETRO.Services.Interfaces.Modbus.IParameterProvider;
using RegionManager = Prism.Regions.IRegionManager;
using EventAggregator = Prism.Events.IEventAggregator;
using ConfigProvider = RENVETRO.Services.Interfaces.ConfigService.IConfigProvider;
using OptionsProvider = RENVETRO.Services.Interfaces.OptionsService.IOptionsProvider;
using IDialogService = Prism.Services.Dialogs.IDialogService;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Prism.Regions;
using System.Collections.Generic;
using System.Linq;

namespace RENVETRO.Modules.Demo.ViewModels;

public class MultipleDeviceOperationsViewModel : RegionViewModelBase
{
    public MultipleDeviceOperationsViewModel(RegionManager regionManager, ModbusProvider modBusProvider,
        EventAggregator eventAggregator, ConfigProvider configService, OptionsProvider optionsProvider,
        IDialogService dialogService, ILogger loggerService)
        : base(regionManager, eventAggregator, configService, optionsProvider, modBusProvider, dialogService,
            loggerService)
    {
    }

    /// <summary>
    /// This bound list of device names is cleared and refilled on every navigation, not appended
    /// to.
    /// </summary>
    public ObservableCollection<string> SelectedDevices { get; set; } = [];

    protected override void DefineCommands()
    {
    }

    protected override void DefineEvents()
    {
    }

    /// <summary>
    /// Leaving the view keeps the current SelectedDevices.
    /// </summary>
    public override void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
        // This throws if "SelectedItems" is absent, because Select runs on a null list.
        IEnumerable<string> items =
            navigationContext.Parameters
            .GetValue<List<TreeItemViewModel>>("SelectedItems")
            .Select(item => item.DisplayMember);
        // Navigation runs on the UI thread, the thread the bound collection must be changed on.
        SelectedDevices.Clear();
        // Names are added in the order of the selected list, and duplicate names are kept.
        SelectedDevices.AddRange(items);
    }

    public override string Error { get; }

    /// <summary>
    /// Every column reports an empty error text, so the view shows no validation errors.
    /// </summary>
    public override string this[string columnName] => string.Empty;
}
