/*
 * Turns parsed command-line options into one navigation of the main region once the module is
 * initialized. OnInitialized asks the provider to parse the command line, then
 * ApplyCommandLineOptions checks the connection, protocol, rating and view values, builds the
 * communication parameters and navigates to the chosen view with every value passed along. A
 * configuration error or an out-of-range value shows an error box and ends the process with code
 * 1. The view name LOAD ends it with code 0 before any navigation.
 */
using System;
using System.Configuration;
using System.Windows;
using CommandLineService;
using IEEE519.Modules.MainModule.Views;
using RENVETRO.DataModels.Config;
using RENVETRO.Services.Interfaces.OptionsService;
using Utils;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace IEEE519.Modules.MainModule
{
    public partial class IEEE519Module : IModule
    {
        private readonly IRegionManager _regionManager;
        private readonly ICommandLineProvider _commandLineProvider;
        private readonly IEventAggregator _eventAggregator;

        public IEEE519Module(
            IRegionManager regionManager,
            ICommandLineProvider commandLineProvider,
            IEventAggregator eventAggregator)
        {
            _regionManager = regionManager;
            _commandLineProvider = commandLineProvider;
            _eventAggregator = eventAggregator;
        }

        private void ApplyCommandLineOptions(Options options)
        {
            // Параметры подключения
            var online = bool.TryParse(options.Online, out var result) && result;
            // Id text that is not a byte, such as "300" or an empty string, falls back to 255.
            if (!byte.TryParse(options.Id, out var deviceConnectionId))
            {
                deviceConnectionId = byte.MaxValue;
            }

            // The command line names the links TCP and SerialPort in any case (see CommandLineProvider);
            // SerialPort is the member Serial.
            if (!Enum.TryParse(string.Equals(options.Protocol, "SerialPort", StringComparison.OrdinalIgnoreCase) ? nameof(CommunicationTypes.Serial) : options.Protocol, true, out CommunicationTypes communicationType))
            {
                // Any other protocol text is reported like a command-line error.
                throw new ArgumentOutOfRangeException(nameof(options.Protocol));
            }

            // Parsing uses the current culture's number format. Text that does not parse, or a
            // negative value, throws. Zero passes the check.
            if (!double.TryParse(options.VRated, out double vRated) || vRated < 0)
                throw new ArgumentOutOfRangeException(nameof(options.VRated), options.VRated, "Rated voltage should be positive float.");

            // The two currents follow the same rule as the voltage but are parsed as float.
            if (!float.TryParse(options.MaxDemandLoadCurrent, out float maxDemandLoadCurrent) || maxDemandLoadCurrent < 0)
                throw new ArgumentOutOfRangeException(nameof(options.MaxDemandLoadCurrent), options.MaxDemandLoadCurrent, "Maximum demand load current should be positive float value.");

            if (!float.TryParse(options.CtPrimaryCurrent, out float ctPrimaryCurrent) || ctPrimaryCurrent < 0)
                throw new ArgumentOutOfRangeException(nameof(options.CtPrimaryCurrent), options.CtPrimaryCurrent, "CT Primary current should be positive float value.");
            // Определяем соответствующую вьюху для данного запроса
            if (string.Equals(options.View, "LOAD", StringComparison.OrdinalIgnoreCase))
            {
                // LOAD leaves the process here with code 0, so the switch below never sees it.
                Environment.Exit(0);
            }

            // The match ignores case. An unrecognised view name is reported like a command-line
            // error.
            string view = options.View.ToLowerInvariant() switch
            {
                "open" => nameof(PreviewDatalog),
                "upload" => nameof(PollLogs),
                "setup" => nameof(Setup),
                "generation" => nameof(Report),
                _ => throw new ArgumentOutOfRangeException(nameof(options.View), options.View, "View should be open, upload, setup, generation or LOAD.")
            };
            
            // The model name is fixed and is not read from the options.
            var modelName = "EM235";
            // A baud rate of 0 is passed on as null. RTS mode is always off.
            var parameters = new CommunicationParameters
            {
                DeviceConnectionId = deviceConnectionId,
                ModelName = modelName,
                TcpAddress = options.Ip,
                Port = options.Port,
                PortName = options.SerialPort,
                BaudRate = options.BaudRate == 0 ? null : options.BaudRate,
                DataFormat = options.DataFormat,
                RtsMode = false
            };

            // The view name is both the navigation target and the Mode parameter, so "upload"
            // navigates to PollLogs with Mode "PollLogs".
            _regionManager.RequestNavigate("MainRegion", view, new NavigationParameters
            {
                { "Mode", view },
                { "Online", online },
                { "Params", parameters },
                { "Protocol", communicationType },
                { "Path", options.Path },
                { "VRated", vRated },
                { "MaxDemandLoadCurrent", maxDemandLoadCurrent },
                { "CtPrimaryCurrent", ctPrimaryCurrent }
            });
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            try
            {
                // Parsing comes first because Options is read from the provider only after this
                // call.
                _commandLineProvider.ParseCommandLine();
                var options = _commandLineProvider.Options;
                // Options are applied only after parsing succeeded; a value they cannot use is
                // reported as a parse error is.
                ApplyCommandLineOptions(options);
            }
            catch (Exception ex) when (ex is ConfigurationErrorsException or ArgumentOutOfRangeException)
            {
                // DefaultDesktopOnly lets the box appear without an owner window. Exceptions other
                // than the two caught types are not handled here.
                MessageBox.Show(ex.Message, "IEEE 519 plugin call error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                Environment.Exit(1);
            }
        }
    }
}
