/*
 * Backs the toolbar region with no commands, events, navigation handling or validation of its own;
 * it only passes its services to the base class and calls Initialize.
 */
using ModbusProvider = RENVETRO.Services.Interfaces.Modbus.IParameterProvider;
using RegionManager = Prism.Regions.IRegionManager;
using EventAggregator = Prism.Events.IEventAggregator;
using ConfigProvider = RENVETRO.Services.Interfaces.ConfigService.IConfigProvider;
using OptionsProvider = RENVETRO.Services.Interfaces.OptionsService.IOptionsProvider;
using IDialogService = Prism.Services.Dialogs.IDialogService;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using RENVETRO.Core.Mvvm;
using Prism.Regions;

namespace RENVETRO.Modules.Demo.ViewModels
{
    public class ToolbarViewModel : RegionViewModelBase
    {
        public ToolbarViewModel(RegionManager regionManager, EventAggregator eventAggregator,
            ConfigProvider configService,
            OptionsProvider optionsProvider, ModbusProvider modBusProvider, IDialogService dialogService,
            ILogger loggerService)
            : base(regionManager, eventAggregator, configService,
                optionsProvider, modBusProvider, dialogService, loggerService)
        {
            Initialize();
        }

        protected override void DefineCommands()
        {
        }

        protected override void DefineEvents()
        {
        }

        /// <summary>
        /// Navigating into or out of the toolbar region changes nothing here.
        /// </summary>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        public override string Error { get; }

        /// <summary>
        /// No column ever reports a validation error.
        /// </summary>
        public override string this[string columnName] => string.Empty;
    }
}
