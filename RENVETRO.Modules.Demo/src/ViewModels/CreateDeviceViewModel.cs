/*
 * Form view model for adding one device by hand over TCP or a serial port. The constructor fills
 * the serial-port and model lists before Initialize runs. The per-field indexer validates each
 * input, and Error combines only the fields that the selected communication type needs.
 * AddDeviceCommand is enabled only while Error is empty. It packs the form into
 * CommunicationParameters and passes them, with ParentGroupId and DeviceName, to
 * TryAddEndPointDeviceAsync in the base class.
 */
using System;
using System.Threading.Tasks;
using MvvmHelpers.Commands;
using MvvmHelpers.Interfaces;
using Utils;
using RENVETRO.Core.Mvvm;
using RENVETRO.DataModels.Config;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.DataService;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.OptionsService;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Extensions.Logging;
using IAsyncCommand = MvvmHelpers.Interfaces.IAsyncCommand;

namespace RENVETRO.Modules.Demo.ViewModels;

public class CreateDeviceViewModel : AddDevicesViewModelBase
{
    private string _deviceName = string.Empty;
    /// <summary>
    /// Defaults are the EightN data format, the loopback address, port 502 (the standard Modbus TCP
    /// port), connection id 1 and 19200 baud.
    /// </summary>
    private DataFormats? _selectedDataFormat = DataFormats.EightN;
    private CommunicationTypes? _selectedCommunication;
    private string _tcpAddress = System.Net.IPAddress.Loopback.ToString();
    private string _port = "502";
    private byte? _deviceConnectionId = 1;
    private string _selectedModelName;
    private BaudRates? _baudRate = BaudRates.B19200;
    /// <summary>
    /// Null CTS/RTS modes become false when the serial parameters are built, since only the value 1
    /// maps to true.
    /// </summary>
    private byte? _ctsMode;
    private byte? _rtsMode;
    private string _selectedSerialPort;

    public CreateDeviceViewModel(IDialogService dialogService, IDeviceRepository deviceRepository,
        IRegionManager regionManager, ISerialScannerProvider serialScannerProvider,
        IParameterProvider modBusProvider, IEventAggregator eventAggregator, IConfigProvider configService,
        IOptionsProvider optionsProvider, ILogger loggerService)
        : base(dialogService, deviceRepository, regionManager, eventAggregator,
            configService, optionsProvider, modBusProvider, loggerService)
    {
        ExistingSerialPorts.Clear();
        ExistingSerialPorts.AddRange(serialScannerProvider.GetExistingSerialPorts());

        ExistingModels.Clear();
        // Only a null models list throws. An empty list is accepted, and then every model name
        // fails the indexer check.
        ExistingModels.AddRange(ConfigProvider.GetModelsList() ?? throw new IndexOutOfRangeException("Models list is empty."));

        Initialize();
    }

    public IAsyncCommand AddDeviceCommand { get; private set; }
    /// <summary>
    /// Filled once in the constructor; the serial-port check in the indexer compares against this
    /// snapshot.
    /// </summary>
    public ObservableCollection<string> ExistingSerialPorts { get; } = new();
    public ObservableUniqueCollection<string> ExistingModels { get; } = new();

    protected sealed override void DefineEvents()
    {
    }

    protected sealed override void DefineCommands()
    {
        // For Usb or null, Error is non-empty, so can-execute is false; an execute that skips that
        // check falls to the throwing default.
        AddDeviceCommand = new AsyncCommand(async () =>
        {
            switch (SelectedCommunication)
            {
                case CommunicationTypes.Tcp:
                    await TryAddTcpEndPointDeviceAsync();
                    break;
                case CommunicationTypes.Serial:
                    await TryAddSerialEndPointDeviceAsync();
                    break;
                default:
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }, _ => string.IsNullOrWhiteSpace(Error));

        CommandsList.Add(AddDeviceCommand);
    }

    /// <summary>
    /// Serial-only fields stay unset in the TCP parameters.
    /// </summary>
    private async Task TryAddTcpEndPointDeviceAsync()
    {
        var parameters = new CommunicationParameters
        {
            TcpAddress = TcpAddress,
            Port = Port,
            DeviceConnectionId = DeviceConnectionId,
            ModelName = SelectedModelName
        };

        await TryAddEndPointDeviceAsync(parameters, CommunicationTypes.Tcp, ParentGroupId, DeviceName);
    }

    private async Task TryAddSerialEndPointDeviceAsync()
    {
        // The serial path sends port name, baud rate, data format and the CTS/RTS flags where TCP
        // sends address and port; both send the connection id and model name.
        var parameters = new CommunicationParameters
        {
            PortName = SelectedSerialPort,
            BaudRate = BaudRate,
            DataFormat = SelectedDataFormat,
            CtsMode = CtsMode == 1,
            RtsMode = RtsMode == 1,
            DeviceConnectionId = DeviceConnectionId,
            ModelName = SelectedModelName
        };

        await TryAddEndPointDeviceAsync(parameters, CommunicationTypes.Serial, ParentGroupId, DeviceName);
    }

    public string DeviceName
    {
        get => _deviceName;
        set => SetProperty(ref _deviceName, value);
    }

    public CommunicationTypes? SelectedCommunication
    {
        get => _selectedCommunication;
        set => SetProperty(ref _selectedCommunication, value);
    }

    public string SelectedModelName
    {
        get => _selectedModelName;
        set => SetProperty(ref _selectedModelName, value);
    }

    public DataFormats? SelectedDataFormat
    {
        get => _selectedDataFormat;
        set => SetProperty(ref _selectedDataFormat, value);
    }

    public byte? CtsMode
    {
        get => _ctsMode;
        set => SetProperty(ref _ctsMode, value);
    }

    public byte? RtsMode
    {
        get => _rtsMode;
        set => SetProperty(ref _rtsMode, value);
    }

    public string TcpAddress
    {
        get => _tcpAddress;
        set => SetProperty(ref _tcpAddress, value);
    }

    public string Port
    {
        get => _port;
        set => SetProperty(ref _port, value);
    }

    public byte? DeviceConnectionId
    {
        get => _deviceConnectionId;
        set => SetProperty(ref _deviceConnectionId, value);
    }

    public string SelectedSerialPort
    {
        get => _selectedSerialPort;
        set => SetProperty(ref _selectedSerialPort, value);
    }

    public BaudRates? BaudRate
    {
        get => _baudRate;
        set => SetProperty(ref _baudRate, value);
    }

    /// <summary>
    /// Returns one message for the named property, or an empty string when the value is valid or
    /// the name has no rule. Each check fires only for its own column, so Error can query fields
    /// one at a time.
    /// </summary>
    public override string this[string columnName]
    {
        get
        {
            if (columnName == nameof(SelectedModelName) &&
                (SelectedModelName is null || !ExistingModels.Contains(SelectedModelName)))
            {
                return "Correct device model name is not specified.";
            }

            // Accepts 1 to 31 inclusive; 0, 32 and null all fail.
            if (columnName == nameof(DeviceConnectionId) &&
                !(DeviceConnectionId is >= byte.MinValue + 1 and <= 31))
            {
                return "Device Modbus ID is incorrect.";
            }

            // Delegates to the ValidateHostName extension from Utils, which decides what counts as
            // a domain name or address.
            if (columnName == nameof(TcpAddress) && !TcpAddress.ValidateHostName())
                return "Domain name or TCP/IP address is not specified";

            if (columnName == nameof(DeviceName) && string.IsNullOrWhiteSpace(DeviceName))
                return "Name is not specified";

            // The port must parse as an unsigned 16-bit value: "502" passes, while "70000" and
            // "-1" fail.
            if (columnName == nameof(Port) && (string.IsNullOrWhiteSpace(Port) ||
                                               !ushort.TryParse(Port, out _)))
                return "Correct port is not specified";

            // Fails for null and for any value that isn't a declared DataFormats member.
            if (columnName == nameof(SelectedDataFormat) && Enum.GetValues(typeof(DataFormats))
                .Cast<DataFormats>().All(df => df != SelectedDataFormat))
            {
                return "No valid data format selected.";
            }

            // The selected port must be one of the ports found at construction; null fails unless
            // that list holds null.
            if (columnName == nameof(SelectedSerialPort) && ExistingSerialPorts.All(port => port != SelectedSerialPort))
            {
                return "No COM port selected.";
            }

            // Only presence is checked, so any non-null BaudRates value passes.
            if (columnName == nameof(BaudRate))
            {
                if (!BaudRate.HasValue)
                {
                    return "No baud rate selected.";
                }
            }
            
            return string.Empty;
        }
    }

    /// <summary>
    /// Validates only the fields of the chosen transport: five for TCP, six for serial. Blank
    /// messages are dropped and the rest joined with newlines, so an empty result means the form is
    /// valid. Usb and null give a fixed message, and enum values beyond these four throw.
    /// </summary>
    public override string Error
    {
        get
        {
            string[] errors;
            switch (SelectedCommunication)
            {
                case CommunicationTypes.Tcp:
                    errors = new[] { this[nameof(DeviceConnectionId)], this[nameof(SelectedModelName)], this[nameof(TcpAddress)],
                        this[nameof(Port)], this[nameof(DeviceName)] };
                    break;
                case CommunicationTypes.Serial:
                    errors = new[]
                    {
                        this[nameof(DeviceConnectionId)], this[nameof(SelectedModelName)],
                        this[nameof(SelectedSerialPort)], this[nameof(BaudRate)], this[nameof(SelectedDataFormat)],
                        this[nameof(DeviceName)]
                    };
                    break;
                case CommunicationTypes.Usb:
                    errors = new[] { "USB yet not supported" };
                    break;
                case null:
                    errors = new[] { "Scan type not selected" };
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return string.Join("\n", errors.Where(e => !string.IsNullOrWhiteSpace(e)));
        }
    }
}
