using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Security;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Threading;
using MvvmHelpers.Commands;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using RENVETRO.Core.Mvvm;
using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
using RENVETRO.DialogueService;
using RENVETRO.Modules.Demo.ViewModels.MeterProperties;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.DataService;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.OptionsService;

namespace RENVETRO.Modules.Demo.ViewModels;

/// <summary>
/// Base of the device pages. Navigation gives the device ("Id") and the catalogue view the page shows ("Mode"; the
/// "BriefInfo" page shows the model's "Basic" view). The rows come from the catalogue with the values the device keeps
/// in the database; reads from and writes to the meter go through <see cref="IParameterProvider"/> with the device's
/// connection settings, and what was read or written is kept with the device.
/// </summary>
public abstract class ViewportBaseViewModel : ViewModelBase, INavigationAware
{
    private const string BriefInfoMode = "BriefInfo";
    private const string BasicViewName = "Basic";
    private const int ReadAttempts = 3;

    private readonly List<(Parameter Parameter, MeterPropertyViewModel Property)> _rows = [];
    private readonly HashSet<MeterPropertyViewModel> _changedRows = [];
    private bool _hasChanges;
    private bool _isModbusOperationInProgress;
    private bool _isUpdatingRows;
    private string _statusMessage = string.Empty;

    protected ViewportBaseViewModel(IDeviceRepository deviceRepository, IRegionManager regionManager,
        IEventAggregator eventAggregator, IConfigProvider configProvider, IOptionsProvider optionsProvider,
        IParameterProvider modbusProvider, IDialogService dialogService, ILogger loggerService)
        : base(eventAggregator, configProvider, optionsProvider, modbusProvider, dialogService, loggerService)
    {
        DeviceRepository = deviceRepository;
        RegionManager = regionManager;
        JoinableTaskContext = ContainerLocator.Container.Resolve<JoinableTaskContext>();
        Initialize();
    }

    /// <summary>
    /// Takes the services from the program's container.
    /// </summary>
    protected ViewportBaseViewModel()
    {
        DeviceRepository = ContainerLocator.Container.Resolve<IDeviceRepository>();
        RegionManager = ContainerLocator.Container.Resolve<IRegionManager>();
        Initialize();
    }

    protected IDeviceRepository DeviceRepository { get; private set; }

    protected IRegionManager RegionManager { get; }

    /// <summary>
    /// The device of the page; null when navigation named none.
    /// </summary>
    public DeviceWrapper? DeviceWrapper { get; private set; }

    public int Id { get; private set; }

    /// <summary>
    /// The catalogue view whose parameters the page shows.
    /// </summary>
    public string ViewName { get; private set; } = BasicViewName;

    public ObservableCollection<MeterPropertyViewModelBase> PropertiesCollection { get; } = [];

    /// <summary>
    /// Cancelled when the page is navigated again or left.
    /// </summary>
    public CancellationTokenSource TokenSource { get; private set; } = new();

    /// <summary>
    /// Whether the user changed a value since the page was loaded, read or written; clearing it forgets the changes.
    /// </summary>
    public bool HasChanges
    {
        get => _hasChanges;
        set
        {
            if (!value)
                _changedRows.Clear();
            SetProperty(ref _hasChanges, value);
        }
    }

    public bool IsModbusOperationInProgress
    {
        get => _isModbusOperationInProgress;
        set => SetProperty(ref _isModbusOperationInProgress, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        protected set => SetProperty(ref _statusMessage, value);
    }

    public ICommand ReadFromDeviceCommand { get; private set; }

    public ICommand WriteToDeviceCommand { get; private set; }

    /// <summary>
    /// What the page writes, as the password prompt names it.
    /// </summary>
    protected virtual string WriteFeatureName => "the settings";

    protected override void DefineCommands()
    {
        ReadFromDeviceCommand = new AsyncCommand(() => RetryReadFromDeviceAsync(TokenSource.Token),
            _ => DeviceWrapper is not null && !IsModbusOperationInProgress);
        CommandsList.Add(ReadFromDeviceCommand);
        WriteToDeviceCommand = new AsyncCommand(WriteToDeviceAsync,
            _ => DeviceWrapper is not null && HasChanges && !IsModbusOperationInProgress);
        CommandsList.Add(WriteToDeviceCommand);
    }

    protected override void DefineEvents()
    {
    }

    public virtual void OnNavigatedTo(NavigationContext navigationContext)
    {
        TokenSource.Cancel();
        TokenSource = new CancellationTokenSource();
        Id = navigationContext.Parameters.GetValue<int>("Id");
        var mode = navigationContext.Parameters.GetValue<string>("Mode");
        ViewName = mode is null || string.Equals(mode, BriefInfoMode, StringComparison.OrdinalIgnoreCase) ? BasicViewName : mode;
        // A new repository (its own context) for each navigation, so the page shows the device as stored now, not as
        // an earlier context loaded it.
        DeviceRepository = ContainerLocator.Container.Resolve<IDeviceRepository>();
        DeviceWrapper = Id > 0 ? new DeviceWrapper(Id, DeviceRepository, ConfigProvider) : null;
        StatusMessage = string.Empty;
        ClearRows();
        Observe(OnNavigatedToAsync(navigationContext));
    }

    /// <summary>
    /// Runs after <see cref="OnNavigatedTo"/> has taken the navigation parameters.
    /// </summary>
    public virtual Task OnNavigatedToAsync(NavigationContext navigationContext) => Task.CompletedTask;

    public virtual bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public virtual void OnNavigatedFrom(NavigationContext navigationContext) => TokenSource.Cancel();

    /// <summary>
    /// Loads the device and shows the parameters of the page's view with the values kept in the database.
    /// </summary>
    protected virtual async Task UpdateViewFromDbAsync()
    {
        if (DeviceWrapper is null)
            return;
        var device = await DeviceWrapper.LoadAsync();
        await JoinableTaskContext.Factory.SwitchToMainThreadAsync();
        ClearRows();
        if (device is null)
        {
            StatusMessage = $"Device {Id} is not in the database.";
            return;
        }

        _isUpdatingRows = true;
        foreach (var (chapter, parameter) in ConfigProvider.GetAllViewParametersWithChapter(device.Model, ViewName) ?? [])
        {
            var property = new MeterPropertyViewModel(parameter, chapter.Name, device.GetConfigValueByParameterData(parameter)?.Value,
                device.Model, EventAggregator, ConfigProvider, OptionsProvider, ModbusProvider, DialogService, LoggerService);
            property.PropertyChanged += OnPropertyValueChanged;
            _rows.Add((parameter, property));
            PropertiesCollection.Add(property);
        }
        _isUpdatingRows = false;
    }

    /// <summary>
    /// Reads the page's meter parameters (loading the page from the database first if needed), shows the values and
    /// keeps them with the device. Throws when the meter cannot be read.
    /// </summary>
    protected virtual async Task UpdateViewFromDeviceAsync()
    {
        if (DeviceWrapper is null)
            return;
        if (DeviceWrapper.Device is null)
            await UpdateViewFromDbAsync();
        var query = _rows.Select(row => row.Parameter).Where(IsOnMeter).ToList();
        if (DeviceWrapper.Device is null || query.Count == 0)
            return;

        var (parameters, type) = DeviceWrapper.GetCommunication();
        IsModbusOperationInProgress = true;
        try
        {
            var values = (await ModbusProvider.GetValues(parameters, type, query, TokenSource.Token))?.ToList() ?? [];
            await JoinableTaskContext.Factory.SwitchToMainThreadAsync();
            _isUpdatingRows = true;
            foreach (var value in values)
            {
                foreach (var row in _rows.Where(row => row.Parameter == value.Parameter))
                    row.Property.Value = value.Value;
            }
            _isUpdatingRows = false;
            await KeepValuesAsync(values);
            StatusMessage = $"Read {values.Count} values from the meter.";
        }
        finally
        {
            _isUpdatingRows = false;
            IsModbusOperationInProgress = false;
        }
    }

    /// <summary>
    /// Reads the meter, trying again after a failure; after the last failed attempt the reason is shown.
    /// </summary>
    protected virtual async Task RetryReadFromDeviceAsync(CancellationToken token)
    {
        for (var attempt = 1; !token.IsCancellationRequested; attempt++)
        {
            try
            {
                await UpdateViewFromDeviceAsync();
                return;
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                LoggerService.LogWarning(e, "Reading device {Id} failed (attempt {Attempt})", Id, attempt);
                if (attempt >= ReadAttempts)
                {
                    StatusMessage = $"The meter could not be read: {e.Message}";
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Writes the values the user changed to the meter (asking for the meter password) and keeps them with the
    /// device; values the meter does not hold (no registers) are only kept with the device.
    /// </summary>
    protected virtual async Task WriteToDeviceAsync()
    {
        if (DeviceWrapper?.Device is null)
            return;
        var changed = _rows.Where(row => _changedRows.Contains(row.Property))
            .Select(row => new ConfigValue { Parameter = row.Parameter, Value = Convert.ToString(row.Property.Value, System.Globalization.CultureInfo.InvariantCulture) })
            .ToList();
        var toMeter = changed.Where(value => IsOnMeter(value.Parameter!) && value.Parameter!.RW != ReadWrite.ReadOnly).ToList();
        if (toMeter.Count > 0)
        {
            SecureString? password = await DialogService.ShowPasswordDialogAsync("Meter password",
                $"Enter the meter password to write {WriteFeatureName}.");
            if (password is null)
                return;
            var (parameters, type) = DeviceWrapper.GetCommunication();
            IsModbusOperationInProgress = true;
            try
            {
                var (register, exceptionCode) = await ModbusProvider.SetValues(parameters, type, toMeter, password, true, token: TokenSource.Token);
                if (exceptionCode != 0)
                {
                    StatusMessage = $"The meter refused the value of register {register} (exception {exceptionCode}).";
                    return;
                }
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                LoggerService.LogWarning(e, "Writing device {Id} failed", Id);
                StatusMessage = $"The meter could not be written: {e.Message}";
                return;
            }
            finally
            {
                IsModbusOperationInProgress = false;
            }
        }

        await KeepValuesAsync(changed);
        HasChanges = false;
        StatusMessage = toMeter.Count > 0 ? $"Wrote {toMeter.Count} values to the meter." : "Saved.";
    }

    public override void Destroy()
    {
        TokenSource.Cancel();
        ClearRows();
        base.Destroy();
    }

    private static bool IsOnMeter(Parameter parameter) => parameter.Queryable && parameter.StartRegister.HasValue;

    /// <summary>
    /// Stores the values in the device's config values and saves them.
    /// </summary>
    private async Task KeepValuesAsync(IEnumerable<ConfigValue> values)
    {
        var device = DeviceWrapper!.Device!;
        device.ConfigValue ??= [];
        foreach (var value in values)
        {
            if (device.GetConfigValueByParameterData(value.Parameter) is { } kept)
                kept.Value = value.Value;
            else
                device.ConfigValue.Add(new ConfigValue { Parameter = value.Parameter, Value = value.Value });
        }
        await DeviceRepository.SaveAsync();
    }

    private void OnPropertyValueChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_isUpdatingRows || sender is not MeterPropertyViewModel property
            || e.PropertyName is not (nameof(MeterPropertyViewModel.Value) or nameof(MeterPropertyViewModel.EnumIndex)))
            return;
        _changedRows.Add(property);
        HasChanges = true;
    }

    private void ClearRows()
    {
        foreach (var (_, property) in _rows)
            property.PropertyChanged -= OnPropertyValueChanged;
        _rows.Clear();
        PropertiesCollection.Clear();
        HasChanges = false;
    }

    private async void Observe(Task task)
    {
        try
        {
            await task;
        }
        catch (Exception e)
        {
            LoggerService.LogError(e, "Opening the page of device {Id} failed", Id);
            StatusMessage = e.Message;
        }
    }
}
