/*
 * Holds the services that every view-model uses, taken from the program's container or passed in.
 * It also keeps two lists tied to the view-model's life: commands, whose CanExecute is raised
 * again on every property change, and event subscription tokens, all disposed by Destroy. A
 * subclass calls Initialize, which runs DefineCommands and then DefineEvents; DefineEvents hands
 * each token to RegisterEvent so that Destroy can release it.
 */
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Threading;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.OptionsService;

namespace RENVETRO.Core.Mvvm;

/// <summary>
/// Base of the program's view-models: the common services, the commands list (re-queried on every property change)
/// and the event subscriptions (dropped by <see cref="Destroy"/>).
/// </summary>
public abstract class ViewModelBase : BindableBase, IDataErrorInfo
{
    /// <summary>
    /// Filled by RegisterEvent; emptied by Destroy.
    /// </summary>
    private readonly List<SubscriptionToken> _eventTokens = [];

    /// <summary>
    /// Takes the services from the program's container.
    /// </summary>
    protected ViewModelBase()
    {
        // ContainerLocator must already hold a container when a view-model is built through this
        // constructor.
        var container = ContainerLocator.Container;
        EventAggregator = container.Resolve<IEventAggregator>();
        ConfigProvider = container.Resolve<IConfigProvider>();
        OptionsProvider = container.Resolve<IOptionsProvider>();
        ModbusProvider = container.Resolve<IParameterProvider>();
        DialogService = container.Resolve<IDialogService>();
        LoggerService = container.Resolve<ILogger>();
        // Only this constructor sets JoinableTaskContext; the other one leaves it null unless a
        // subclass assigns it.
        JoinableTaskContext = container.Resolve<JoinableTaskContext>();
    }

    protected ViewModelBase(IEventAggregator eventAggregator, IConfigProvider configProvider, IOptionsProvider optionsProvider,
        IParameterProvider modbusProvider, IDialogService dialogService, ILogger loggerService)
    {
        EventAggregator = eventAggregator;
        ConfigProvider = configProvider;
        OptionsProvider = optionsProvider;
        ModbusProvider = modbusProvider;
        DialogService = dialogService;
        LoggerService = loggerService;
    }

    public IEventAggregator EventAggregator { get; protected set; }

    public IConfigProvider ConfigProvider { get; protected set; }

    public IOptionsProvider OptionsProvider { get; protected set; }

    public IParameterProvider ModbusProvider { get; protected set; }

    public IDialogService DialogService { get; protected set; }

    public ILogger LoggerService { get; protected set; }

    public JoinableTaskContext JoinableTaskContext { get; protected set; }

    /// <summary>
    /// The view-model's commands; their CanExecute is asked again whenever a property changes.
    /// </summary>
    public ICollection<ICommand> CommandsList { get; } = [];

    /// <summary>
    /// An empty string tells IDataErrorInfo bindings that there is no error.
    /// </summary>
    public virtual string Error => string.Empty;

    public virtual string this[string columnName] => string.Empty;

    protected void Initialize()
    {
        // Commands are defined first, so they already exist when DefineEvents runs.
        DefineCommands();
        DefineEvents();
    }

    protected abstract void DefineCommands();

    protected abstract void DefineEvents();

    protected void RegisterEvent(SubscriptionToken token) => _eventTokens.Add(token);

    public virtual void Destroy()
    {
        // Disposing a token ends its subscription. Clearing the list afterwards means a second
        // Destroy disposes nothing again.
        foreach (var token in _eventTokens)
            token.Dispose();
        _eventTokens.Clear();
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs args)
    {
        // The base runs first, so listeners see the property change before the commands are asked
        // again.
        base.OnPropertyChanged(args);
        foreach (var command in CommandsList)
        {
            // Commands of any other type are skipped and never have their CanExecute raised.
            switch (command)
            {
                case DelegateCommandBase delegateCommand:
                    delegateCommand.RaiseCanExecuteChanged();
                    break;
                case MvvmHelpers.Commands.AsyncCommand asyncCommand:
                    asyncCommand.RaiseCanExecuteChanged();
                    break;
                case MvvmHelpers.Commands.Command plainCommand:
                    plainCommand.RaiseCanExecuteChanged();
                    break;
            }
        }
    }
}
