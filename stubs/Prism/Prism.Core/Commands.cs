// Stands in for Prism.Commands of the Prism.Core package, which cannot be had here: only the members the code calls.
using System.Windows.Input;

namespace Prism.Commands;

/// <summary>
/// CanExecuteChanged is raised on the SynchronizationContext current when the command was made (the UI thread for
/// view-models), so RaiseCanExecuteChanged may be called from any thread.
/// </summary>
public abstract class DelegateCommandBase : ICommand
{
    private readonly SynchronizationContext? _context = SynchronizationContext.Current;

    public event EventHandler? CanExecuteChanged;

    public void RaiseCanExecuteChanged()
    {
        if (_context is null || _context == SynchronizationContext.Current)
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        else
            _context.Post(_ => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
    }

    bool ICommand.CanExecute(object? parameter) => CanExecuteParameter(parameter);

    void ICommand.Execute(object? parameter) => ExecuteParameter(parameter);

    protected abstract bool CanExecuteParameter(object? parameter);

    protected abstract void ExecuteParameter(object? parameter);
}

public class DelegateCommand(Action executeMethod, Func<bool>? canExecuteMethod = null) : DelegateCommandBase
{
    protected override bool CanExecuteParameter(object? parameter) => canExecuteMethod?.Invoke() ?? true;

    protected override void ExecuteParameter(object? parameter) => executeMethod();
}

public class DelegateCommand<T>(Action<T> executeMethod, Func<T, bool>? canExecuteMethod = null) : DelegateCommandBase
{
    public bool CanExecute(T parameter) => canExecuteMethod?.Invoke(parameter) ?? true;

    public void Execute(T parameter) => executeMethod(parameter);

    protected override bool CanExecuteParameter(object? parameter) => CanExecute((T)parameter!);

    protected override void ExecuteParameter(object? parameter) => Execute((T)parameter!);
}
