/*
 * Wraps an async delegate as an ICommand that cannot start a second run while one is still
 * awaited. CanExecute is false while a run is in progress or after SetCanExecute(false) has closed
 * the outside gate. Each change to either gate raises CanExecuteChanged, so bound controls query
 * CanExecute again.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace RENVETRO.Modules.Demo.XamlHelpers;

public class AsyncExclusiveCommand : ICommand
{
    private bool _isExecuting;
    private readonly Func<Task> _executeMethod;
    private bool _canExecuteExternal = true;

    public event EventHandler? CanExecuteChanged;

    public AsyncExclusiveCommand(Func<Task> executeMethod)
    {
        _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
    }

    public bool CanExecute(object? parameter) => !_isExecuting && _canExecuteExternal;

    public async void Execute(object? parameter)
    {
        if (!CanExecute(parameter))
            return;

        // The flag is set and announced before the await, so bound controls disable before the
        // delegate's work begins.
        _isExecuting = true;
        OnCanExecuteChanged();

        try
        {
            await _executeMethod();
        }
        finally
        {
            // The reset sits in finally, so the command re-enables even when the awaited task
            // throws.
            _isExecuting = false;
            OnCanExecuteChanged();
        }
    }

    protected virtual void OnCanExecuteChanged()
    {
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// This gate is independent of the running flag; both must allow execution.
    /// </summary>
    public void SetCanExecute(bool canExecute)
    {
        _canExecuteExternal = canExecute;
        OnCanExecuteChanged();
    }
}
