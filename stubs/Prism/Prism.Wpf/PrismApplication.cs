// Stands in for PrismApplication of the Prism.Wpf package (with its container package), which cannot be had here:
// the start of a Prism program, with only the members a program's App overrides.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Prism;

/// <summary>
/// At start-up: makes the container (also ContainerLocator.Container) with the event aggregator, region manager,
/// dialog service and module catalogue; calls RegisterTypes, ConfigureModuleCatalog, CreateShell and InitializeShell
/// (the regions its XAML names exist from then on); builds each module through the container and calls its
/// RegisterTypes, then its OnInitialized, in catalogue order; last OnInitialized, which shows the shell.
/// </summary>
public abstract class PrismApplication : Application
{
    public IContainerProvider Container { get; private set; } = null!;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var container = new ContainerExtension();
        Container = container;
        ContainerLocator.SetContainerExtension(container);

        var moduleCatalog = new ModuleCatalog();
        container.RegisterInstance<IModuleCatalog>(moduleCatalog);
        container.RegisterSingleton<IEventAggregator, EventAggregator>();
        container.RegisterSingleton<IRegionManager, RegionManager>();
        container.RegisterSingleton<IDialogService, DialogService>();
        RegisterTypes(container);
        ConfigureModuleCatalog(moduleCatalog);

        var shell = CreateShell();
        if (shell is not null)
            InitializeShell(shell);

        foreach (var moduleType in moduleCatalog.Modules)
        {
            var module = (IModule)container.Resolve(moduleType);
            module.RegisterTypes(container);
            module.OnInitialized(container);
        }
        OnInitialized();
    }

    protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

    protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
    {
    }

    protected abstract Window CreateShell();

    protected virtual void InitializeShell(Window shell) => MainWindow = shell;

    protected virtual void OnInitialized() => MainWindow?.Show();
}
