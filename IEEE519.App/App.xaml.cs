using System.Windows;
using CommandLineService;
using IEEE519.Modules.MainModule;
using IEEE519.Modules.MainModule.Services;
using Microsoft.Extensions.Logging;
using Prism;
using Prism.Ioc;
using Prism.Modularity;
using RENVETRO.ConfigService;
using RENVETRO.ModbusService;
using RENVETRO.OptionsService;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.Connection;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.OptionsService;

namespace IEEE519.App;

/// <summary>
/// The IEEE 519 plug-in's start: registers the services the module's parts take, then shows the shell;
/// <see cref="IEEE519Module"/> reads the command line and opens the requested view in MainRegion.
/// </summary>
public partial class App : PrismApplication
{
    protected override Window CreateShell() => Container.Resolve<Shell>();

    protected override void RegisterTypes(IContainerRegistry containerRegistry)
    {
        var logger = LoggerFactory.Create(builder => builder.AddDebug()).CreateLogger("IEEE519");
        containerRegistry.RegisterInstance<ILogger>(logger);

        containerRegistry.RegisterSingleton<ICommandLineProvider, CommandLineProvider>();
        containerRegistry.RegisterSingleton<IConfigProvider, ConfigProvider>();
        containerRegistry.RegisterSingleton<IOptionsProvider, OptionsProvider>();

        // As in the desktop program: one pool behind both of its interfaces, serving TCP and serial meters.
        containerRegistry.RegisterSingleton<ModbusConnectionPool>();
        containerRegistry.Register<IModbusConnectionPool>(c => c.Resolve<ModbusConnectionPool>());
        containerRegistry.Register<IModbusConnectionInvalidator>(c => c.Resolve<ModbusConnectionPool>());
        containerRegistry.RegisterSingleton<IUnitScaleProvider, UnitScaleProvider>();
        containerRegistry.RegisterSingleton<IParameterProvider, ParameterProvider>();

        containerRegistry.RegisterSingleton<IShutdownCoordinator>(_ => new ShutdownCoordinator(logger, null, null, null, null));
    }

    protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog) => moduleCatalog.AddModule<IEEE519Module>();

    /// <summary>
    /// Closing the shell ends the program through the shutdown coordinator, which closes the meter connections and
    /// gives the foreground back to the program that started the plug-in.
    /// </summary>
    protected override void OnInitialized()
    {
        var coordinator = Container.Resolve<IShutdownCoordinator>();
        coordinator.RegisterForDispose(Container.Resolve<ModbusConnectionPool>());
        MainWindow.Closed += (_, _) => coordinator.BeginShutdown(0, "Shell closed");
        base.OnInitialized();
    }
}
