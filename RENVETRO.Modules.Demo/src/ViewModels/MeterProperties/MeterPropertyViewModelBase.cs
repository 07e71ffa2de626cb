using Microsoft.Extensions.Logging;
using Prism.Services.Dialogs;
using RENVETRO.Core.Mvvm;
using RENVETRO.DataModels.Config;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.OptionsService;

namespace RENVETRO.Modules.Demo.ViewModels.MeterProperties;

/// <summary>
/// A row of a device page: one meter setting under its chapter; <see cref="Type"/> is the key of the template that
/// shows it.
/// </summary>
public abstract class MeterPropertyViewModelBase : ViewModelBase
{
    protected MeterPropertyViewModelBase(IEventAggregator eventAggregator, IConfigProvider configProvider,
        IOptionsProvider optionsProvider, IParameterProvider modbusProvider, IDialogService dialogService, ILogger loggerService)
        : base(eventAggregator, configProvider, optionsProvider, modbusProvider, dialogService, loggerService)
    {
    }

    public abstract string Name { get; }

    public abstract string Chapter { get; }

    public string Type => TemplateKey;

    public ReadWrite RW { get; protected init; }

    protected abstract string TemplateKey { get; }
}
