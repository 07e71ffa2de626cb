/*
 * Adds region navigation to ViewModelBase. It keeps the region manager and leaves the navigation
 * callbacks and the validation members for each subclass to supply.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.OptionsService;

namespace RENVETRO.Core.Mvvm;

/// <summary>
/// A view-model of a view shown in a region: it takes part in navigation.
/// </summary>
public abstract class RegionViewModelBase : ViewModelBase, INavigationAware
{
    /// <summary>
    /// This overload sets services through the base constructor that takes them as arguments, which
    /// leaves JoinableTaskContext unset.
    /// </summary>
    protected RegionViewModelBase(IRegionManager regionManager, IEventAggregator eventAggregator, IConfigProvider configProvider,
        IOptionsProvider optionsProvider, IParameterProvider modbusProvider, IDialogService dialogService, ILogger loggerService)
        : base(eventAggregator, configProvider, optionsProvider, modbusProvider, dialogService, loggerService)
    {
        RegionManager = regionManager;
    }

    protected IRegionManager RegionManager { get; }

    /// <summary>
    /// Declared abstract again, so each region view-model must supply its own error text in place
    /// of the empty base default.
    /// </summary>
    public abstract override string Error { get; }

    public abstract override string this[string columnName] { get; }

    public abstract void OnNavigatedTo(NavigationContext navigationContext);

    /// <summary>
    /// Returning true lets the region reuse this instance for every navigation to its view.
    /// </summary>
    public virtual bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public abstract void OnNavigatedFrom(NavigationContext navigationContext);
}
