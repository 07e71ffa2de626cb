using HandyControl.Tools.Extension;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace RENVETRO.DialogueService.Navigation;

/// <summary>
/// The dialog-navigation control. Exposes the current child-view as bindable state,
/// and implements a single-slot push/await: at most one child at a time.
/// </summary>
internal sealed class NavigationHost : INotifyPropertyChanged
{
    private FrameworkElement? _currentChildView;
    private Action? _cancelActiveChild;

    public event PropertyChangedEventHandler? PropertyChanged;

    public FrameworkElement? CurrentChildView
    {
        get { return _currentChildView; }
        private set
        {
            // Reference comparison avoids raising change notifications when the same view is set
            // again.
            if (ReferenceEquals(_currentChildView, value))
            {
                return;
            }
            _currentChildView = value;
            RaisePropertyChanged();
            RaisePropertyChanged(nameof(HasChild));
        }
    }

    public bool HasChild => _currentChildView is not null;

    // ── push / await ──────────────────────────────────────────────────────────────────────────

    /// <summary>
    /// Installs <paramref name="childVm"/>'s completion signal and shows the child, returning a task that
    /// completes with the child's Result when the child closes itself through its CloseAction.
    /// </summary>
    internal Task<T> PushAsync<T>(IDialogResultable<T> childVm, FrameworkElement childView)
    {
        if (childVm is null)
        {
            throw new ArgumentNullException(nameof(childVm));
        }
        if (childView is null)
        {
            throw new ArgumentNullException(nameof(childView));
        }
        // Single slot: a second push while a child is shown throws rather than replacing it, so no
        // earlier task is left waiting.
        if (_currentChildView is not null)
        {
            throw new InvalidOperationException("Cannot push a second child while one is active.");
        }

        // Continuations run asynchronously so awaiting code does not execute inside CloseAction,
        // before the finally block has cleared the slot.
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Kept separately from CloseAction so a shell close can cancel the task without reading
        // the child's Result.
        _cancelActiveChild = () => tcs.TrySetCanceled();

        childVm.CloseAction = () =>
        {
            try
            {
                tcs.TrySetResult(childVm.Result);
            }
            finally
            {
                // The finally clears the slot even if reading Result throws, so a later push is
                // not blocked.
                _cancelActiveChild = null;
                CurrentChildView = null;
            }
        };

        CurrentChildView = childView;
        return tcs.Task;
    }

    /// <summary>
    /// Called when the dialog closes with the child active. Wakes any awaiting task as canceled and
    /// takes the child down with the dialog; a no-op when no child is active.
    /// </summary>
    internal void NotifyShellClosed()
    {
        // Copied and cleared before invoking, so a second call or a close racing the child's own
        // close cancels at most once.
        var cancelActiveChild = _cancelActiveChild;
        if (cancelActiveChild is null)
        {
            return;
        }
        _cancelActiveChild = null;
        cancelActiveChild();
        CurrentChildView = null;
    }

    private void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
