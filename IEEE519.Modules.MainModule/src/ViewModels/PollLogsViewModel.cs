using System.Windows;
using System.Windows.Threading;
using IEEE519.Modules.MainModule.Helpers;
using MvvmHelpers;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using RENVETRO.DataModels.Config;
using RENVETRO.DialogueService;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.OptionsService;
using CommunicationParameters = Utils.CommunicationParameters;

namespace IEEE519.Modules.MainModule.ViewModels;

/// <summary>
/// The "upload" view's model: holds the values the module navigates with, checks an online meter
/// (<see cref="DeviceValidation"/>: an unsupported one ends the program with exit code 7 unless IgnoreDeviceType),
/// then lets the view show its window (<see cref="CanShowWindow"/>).
/// </summary>
public class PollLogsViewModel : BindableBase, INavigationAware
{
    private readonly IConfigProvider _configProvider;
    private readonly IParameterProvider _parameterProvider;
    private readonly IOptionsProvider _optionsProvider;
    private readonly IDialogService _dialogService;
    private bool _canShowWindow;

    public PollLogsViewModel(IConfigProvider configProvider, IParameterProvider parameterProvider,
        IOptionsProvider optionsProvider, IDialogService dialogService)
    {
        _configProvider = configProvider;
        _parameterProvider = parameterProvider;
        _optionsProvider = optionsProvider;
        _dialogService = dialogService;
    }

    /// <summary>Read by the view, which keeps its window hidden until this is true.</summary>
    public bool CanShowWindow
    {
        get => _canShowWindow;
        private set => SetProperty(ref _canShowWindow, value);
    }

    public string? Mode { get; private set; }

    public bool Online { get; private set; }

    public CommunicationParameters? Params { get; private set; }

    public CommunicationTypes Protocol { get; private set; }

    public string? Path { get; private set; }

    public double VRated { get; private set; }

    public float MaxDemandLoadCurrent { get; private set; }

    public float CtPrimaryCurrent { get; private set; }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        var parameters = navigationContext.Parameters;
        Mode = parameters.GetValue<string>("Mode");
        Online = parameters.GetValue<bool>("Online");
        Params = parameters.GetValue<CommunicationParameters>("Params");
        Protocol = parameters.GetValue<CommunicationTypes>("Protocol");
        Path = parameters.GetValue<string>("Path");
        VRated = parameters.GetValue<double>("VRated");
        MaxDemandLoadCurrent = parameters.GetValue<float>("MaxDemandLoadCurrent");
        CtPrimaryCurrent = parameters.GetValue<float>("CtPrimaryCurrent");
        ShowWindowAsync().SafeFireAndForget();
    }

    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    private async Task ShowWindowAsync()
    {
        // The view listens for CanShowWindow from its Loaded event on, so this waits until the window has loaded.
        await Dispatcher.Yield(DispatcherPriority.ContextIdle);
        try
        {
            if (Online)
                await DeviceValidation.ValidateDeviceOnlineAsync(_configProvider, _parameterProvider, _optionsProvider,
                    _dialogService, Params!, Protocol);
        }
        catch (Exception ex)
        {
            // A meter that cannot be read is reported; the window is shown all the same.
            await _dialogService.ShowDialogAsync("Device error", ex.Message, MessageBoxImage.Error);
        }
        CanShowWindow = true;
    }
}
