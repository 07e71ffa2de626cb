using System.Reflection;
using System.Windows;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Threading;
using Prism;
using Prism.Ioc;
using RENVETRO.ConfigService;
using RENVETRO.ModbusService;
using RENVETRO.OptionsService;
using RENVETRO.RealTimeEngine;
using RENVETRO.SerialTransport;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.Connection;
using RENVETRO.Services.Interfaces.MenuService;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.OptionsService;
using RENVETRO.UsbTransport;
using Renvetro.Utils.Attributes;

namespace RENVETRO.App;

/// <summary>
/// The desktop program's start: registers the services of every part, then shows the shell.
/// </summary>
public partial class App : PrismApplication
{
    protected override Window CreateShell() => Container.Resolve<MainWindow>();

    protected override void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // Made here, on the UI thread, so the view-models can switch back to it.
        containerRegistry.RegisterInstance(new JoinableTaskContext());
        containerRegistry.RegisterInstance<ILogger>(LoggerFactory.Create(builder => builder.AddDebug()).CreateLogger("RENVETRO"));
        containerRegistry.RegisterInstance(TimeProvider.System);

        containerRegistry.RegisterSingleton<IConfigProvider, ConfigProvider>();
        containerRegistry.RegisterSingleton<IOptionsProvider, OptionsProvider>();
        containerRegistry.RegisterSingleton<IMenuStateService, MenuStateService>();
        containerRegistry.RegisterSingleton<IDeviceConnectionStateService, DeviceConnectionStateService>();

        // One pool behind both of its interfaces.
        containerRegistry.RegisterSingleton<ModbusConnectionPool>();
        containerRegistry.Register<IModbusConnectionPool>(c => c.Resolve<ModbusConnectionPool>());
        containerRegistry.Register<IModbusConnectionInvalidator>(c => c.Resolve<ModbusConnectionPool>());
        containerRegistry.RegisterSingleton<IUnitScaleProvider, UnitScaleProvider>();
        containerRegistry.RegisterSingleton<IParameterProvider, ParameterProvider>();
        containerRegistry.RegisterSingleton<IDeviceReachabilityService, DeviceReachabilityService>();
        containerRegistry.RegisterSingleton<IParameterChapterFinder, ParameterChapterFinder>();

        // One scanner each, so StopScan reaches the running scan.
        containerRegistry.RegisterSingleton<ISerialScannerProvider>(c => InjectProperties(c, new SerialScannerProvider()));
        containerRegistry.RegisterSingleton<IUsbScannerProvider>(c => InjectProperties(c, new UsbScannerProvider(c.Resolve<ILogger>())));
    }

    /// <summary>
    /// Stops the USB host program the USB connections started.
    /// </summary>
    protected override void OnExit(ExitEventArgs e)
    {
        UsbHostProcessManager.Instance.Dispose();
        base.OnExit(e);
    }

    /// <summary>
    /// Sets the properties marked [Injectable] (they may be internal and init-only) from the container.
    /// </summary>
    internal static T InjectProperties<T>(IContainerProvider container, T instance) where T : notnull
    {
        for (var type = instance.GetType(); type is not null; type = type.BaseType)
        {
            foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (property.IsDefined(typeof(InjectableAttribute)))
                    property.SetValue(instance, container.Resolve(property.PropertyType));
            }
        }
        return instance;
    }
}
