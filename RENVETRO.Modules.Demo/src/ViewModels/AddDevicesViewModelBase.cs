/*
 * Base for view models that create a device under a group chosen by navigation. OnNavigatedTo
 * reads the parent group id and name from the navigation parameters. Derived classes build
 * CommunicationParameters and pass them, with that id, to TryAddEndPointDeviceAsync. A created
 * device is announced through Navigate2SelectedTreeItemEvent, and leaving the view calls Destroy.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmHelpers.Interfaces;
using Utils;
using RENVETRO.Core.Mvvm;
using RENVETRO.DataModels.Config;
using RENVETRO.Modules.Demo.Events;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.DataService;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.OptionsService;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace RENVETRO.Modules.Demo.ViewModels;

public abstract class AddDevicesViewModelBase : RegionViewModelBase
{
    protected readonly IDeviceRepository DeviceRepository;
    /// <summary>
    /// Holds the raw group name, which the ParentGroupName getter wraps in display text: "Pumps"
    /// becomes "Create new device in Pumps group".
    /// </summary>
    private string _parentGroupName = "Root folder";

    protected AddDevicesViewModelBase(IDialogService dialogService, IDeviceRepository deviceRepository,
        IRegionManager regionManager, IEventAggregator eventAggregator, IConfigProvider configService,
        IOptionsProvider optionsProvider, IParameterProvider modBusProvider, ILogger loggerService) : base(regionManager, eventAggregator,
        configService, optionsProvider, modBusProvider, dialogService, loggerService)
    {
        DeviceRepository = deviceRepository;
    }

    /// <summary>
    /// Not assigned here; the protected setter lets derived classes supply it.
    /// </summary>
    public DelegateCommand StopScan { get; protected set; }

    protected int ParentGroupId { get; private set; }

    public string ParentGroupName
    {
        get => $"Create new device in {_parentGroupName} group";
        private set => SetProperty(ref _parentGroupName, value);
    }

    protected abstract override void DefineCommands();

    protected abstract override void DefineEvents();

    /// <summary>
    /// Both failure paths show the same message. A blank or empty model name stops before the
    /// repository is called, and a null device from CreateNewDevice means creation failed. On
    /// success, subscribers of the navigation event get the new device id and the fullReload flag.
    /// </summary>
    protected async Task TryAddEndPointDeviceAsync(CommunicationParameters parameters,
        CommunicationTypes communicationType, int parentGroupId, string deviceName, bool fullReload = true)
    {
        if (string.IsNullOrWhiteSpace(parameters.ModelName)) DialogService.ShowDeviceCreationImpossibleMessage();
        else
        {
            var device =
                await DeviceRepository.CreateNewDevice(parentGroupId, parameters, deviceName, communicationType);

            if (device is not null)
                EventAggregator.GetEvent<Navigate2SelectedTreeItemEvent>().Publish(
                    new Navigate2SelectedTreeItemEventArgs(device.Id, fullReload));
            else
                DialogService.ShowDeviceCreationImpossibleMessage();
        }
    }

    public override void OnNavigatedFrom(NavigationContext navigationContext)
    {
        Destroy();
    }

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
        // "Id" is the parent group; GetValue gives 0 when it is absent, and an absent "ItemName" keeps
        // the "Root folder" text.
        ParentGroupId = navigationContext.Parameters.GetValue<int>("Id");
        ParentGroupName = navigationContext.Parameters.GetValue<string>("ItemName") ?? "Root folder";
    }
}
