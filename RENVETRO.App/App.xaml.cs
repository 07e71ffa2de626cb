using System.Reflection;
using System.Windows;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Threading;
using Prism;
using Prism.Ioc;
using Prism.Modularity;
using RENVETRO.ConfigService;
using RENVETRO.DataAccess;
using RENVETRO.DataService.Repositories;
using RENVETRO.DialogueService;
using RENVETRO.DialogueService.ViewModels;
using RENVETRO.DialogueService.Views;
using RENVETRO.ModbusService;
using RENVETRO.Modules.Demo;
using RENVETRO.OptionsService;
using RENVETRO.RealTimeEngine;
using RENVETRO.SerialTransport;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.Connection;
using RENVETRO.Services.Interfaces.DataService;
using RENVETRO.Services.Interfaces.DialogService;
using RENVETRO.Services.Interfaces.Files;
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
    protected override Window CreateShell()
    {
        // The database named by DataSource (App.config) lies beside the program; its tables are made at start.
        AppDomain.CurrentDomain.SetData("DataDirectory", AppContext.BaseDirectory);
        using (var context = Container.Resolve<DbAccess>())
            context.Database.EnsureCreated();
        return Container.Resolve<MainWindow>();
    }

    /// <summary>
    /// The Demo module: the device tree, the device pages and their navigation.
    /// </summary>
    protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog) => moduleCatalog.AddModule<DemoModule>();

    protected override void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // Made here, on the UI thread, so the view-models can switch back to it.
        var joinableTaskContext = new JoinableTaskContext();
        containerRegistry.RegisterInstance(joinableTaskContext);
        DialogServiceExtensions.Configure(joinableTaskContext);
        containerRegistry.RegisterInstance<ILogger>(LoggerFactory.Create(builder => builder.AddDebug()).CreateLogger("RENVETRO"));
        containerRegistry.RegisterInstance(TimeProvider.System);

        containerRegistry.RegisterSingleton<IConfigProvider, ConfigProvider>();
        containerRegistry.RegisterSingleton<IOptionsProvider, OptionsProvider>();
        containerRegistry.RegisterSingleton<IMenuStateService, MenuStateService>();
        containerRegistry.RegisterSingleton<IDeviceConnectionStateService, DeviceConnectionStateService>();

        // A context of its own for each caller (a context is not for several threads); a device repository
        // finds groups on its own context.
        containerRegistry.Register<DbAccess>(c => new DbAccess(c.Resolve<IOptionsProvider>()));
        containerRegistry.Register<IGroupRepository>(c => new GroupRepository(c.Resolve<DbAccess>()));
        containerRegistry.Register<IDeviceRepository>(c =>
        {
            var context = c.Resolve<DbAccess>();
            return new DeviceRepository(context, new GroupRepository(context), c.Resolve<IConfigProvider>());
        });

        // One pool behind both of its interfaces.
        containerRegistry.RegisterSingleton<ModbusConnectionPool>();
        containerRegistry.Register<IModbusConnectionPool>(c => c.Resolve<ModbusConnectionPool>());
        containerRegistry.Register<IModbusConnectionInvalidator>(c => c.Resolve<ModbusConnectionPool>());
        containerRegistry.RegisterSingleton<IUnitScaleProvider, UnitScaleProvider>();
        containerRegistry.RegisterSingleton<IParameterProvider, ParameterProvider>();
        containerRegistry.RegisterSingleton<DataLogProvider>();
        containerRegistry.RegisterSingleton<IFileOperationProvider, FileOperationProvider>();
        containerRegistry.RegisterSingleton<IDeviceReachabilityService, DeviceReachabilityService>();
        containerRegistry.RegisterSingleton<IParameterChapterFinder, ParameterChapterFinder>();

        // One dialog service behind both of its interfaces (it keeps the stack of open dialogs); the views'
        // view-models are made by auto-wiring, the start-recording one with its [Injectable] dialog service.
        containerRegistry.RegisterSingleton<IAlertService, AlertService>();
        containerRegistry.RegisterSingleton<CustomDialogService>();
        containerRegistry.Register<ICustomDialogService>(c => c.Resolve<CustomDialogService>());
        containerRegistry.Register<IDatasetEditorDialogService>(c => c.Resolve<CustomDialogService>());
        containerRegistry.RegisterSingleton<IFilePickerService, FilePickerService>();
        containerRegistry.Register<StartRecordingDialogViewModel>(c => InjectProperties(c, new StartRecordingDialogViewModel()));
        containerRegistry.RegisterDialog<RequestPasswordDialog, RequestPasswordDialogViewModel>("RequestPasswordDialog");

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
