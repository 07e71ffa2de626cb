/*
 * View model for a device's brief info view: once navigation supplies a device, it loads the
 * stored values and then reads live values from the device.
 */
using MvvmHelpers.Interfaces;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.DataService;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.OptionsService;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using Microsoft.Extensions.Logging;

namespace RENVETRO.Modules.Demo.ViewModels;

public class BriefInfoViewModel : ViewportBaseViewModel
{
    private double _groupHeaderFontSize = 16;

    public BriefInfoViewModel(IRegionManager regionManager, IDeviceRepository deviceRepository,
        IParameterProvider modBusProvider, IEventAggregator eventAggregator, IConfigProvider configService,
        IOptionsProvider optionsProvider, IDialogService dialogService, ILogger loggerService) : base(deviceRepository,
        regionManager, eventAggregator, configService, optionsProvider, modBusProvider, dialogService, loggerService)
    {
    }

    public double GroupHeaderFontSize
    {
        get => _groupHeaderFontSize;
        protected set => SetProperty(ref _groupHeaderFontSize, value);
    }

    /// <summary>
    /// Being async void, this returns to the navigation caller at the first await. Nothing loads
    /// when base.OnNavigatedTo leaves DeviceWrapper null. HasChanges is cleared after the database
    /// load, so the loaded values don't count as edits when the device read starts.
    /// </summary>
    public override async void OnNavigatedTo(NavigationContext navigationContext)
    {
        base.OnNavigatedTo(navigationContext);

        if (DeviceWrapper is not null)
        {
            await UpdateViewFromDbAsync();
            HasChanges = false;
            await RetryReadFromDeviceAsync(TokenSource.Token);
        }
    }
}
