/*
 * Turns each dialog request into a view plus an auto-wired view model, sets up the view model
 * through a caller lambda, and awaits the result the view model produces. Most dialogs go through
 * ShowAsync, which switches to the main thread and then picks a route. If a NavigationHost is
 * open, the request goes to the innermost one. If not, a new DialogShell is shown and its own host
 * stays on the stack while it is open. That lets dialogs opened from inside the shell route into
 * it instead of opening a second window. Alerts skip this path and go straight to the alert
 * service; the firmware progress dialog returns a handle that stays live after the method returns.
 */
using HandyControl.Tools.Extension;
using Microsoft.VisualStudio.Threading;
using Renvetro.Utils.Enums;
using RENVETRO.DataModels.DB;
using DialogViews = RENVETRO.DialogueService.Views;
using Dialog = HandyControl.Controls.Dialog;
using RENVETRO.DialogueService.ViewModels;
using RENVETRO.DialogueService.Navigation;
using RENVETRO.Services.Interfaces.DialogService;
using RENVETRO.RealTimeEngine;
using Prism.Ioc;
using System.Security;
using Utils;
using System.Windows;

namespace RENVETRO.DialogueService;

/// <summary>
/// Main dialog service implementation that handles basic and advanced dialog operations.
/// </summary>
public sealed class CustomDialogService : ICustomDialogService, IDatasetEditorDialogService
{
    /// <summary>
    /// Used to hop onto the UI thread before any view is constructed, because WPF elements must be
    /// created and shown on the thread that owns them.
    /// </summary>
    private readonly JoinableTaskContext _joinableTaskContext;
    /// <summary>
    /// Target of the Show*AlertAsync methods, which add an alert item and never open a dialog.
    /// </summary>
    private readonly IAlertService _alertService;

    /// <summary>
    /// Dialog registration token for the firmware update progress dialog.
    /// Uses a named token so HandyControl replaces any previous instance,
    /// preventing stale dialogs from staying open if the UI layer is re-mounted.
    /// </summary>
    private const string FirmwareProgressDialogToken = "RENVETRO.FirmwareUpdateProgressDialog";

    /// <summary>
    /// Innermost-wins stack of currently open navigation hosts. A host is pushed when it opens
    /// and popped on close; requests are routed to the top of the stack.
    /// </summary>
    private readonly Stack<NavigationHost> _hostStack = new();

    public CustomDialogService(
        JoinableTaskContext joinableTaskContext,
        IAlertService alertService)
    {
        _joinableTaskContext = joinableTaskContext;
        _alertService = alertService;
    }

    // ========== Basic Dialogs ==========

    public Task<DialogResult> ShowConfirmationAsync(string message, string title,
        string okButtonName = "Yes", string cancelButtonName = "No", string token = "")
    {
        // Ask type with caller-chosen button captions; the task completes with whatever
        // DialogResult the SimpleDialogViewModel reports.
        return ShowAsync<DialogViews.SimpleDialog, SimpleDialogViewModel, DialogResult>(token, vm =>
        {
            vm.Title = title;
            vm.Message = message;
            vm.OkButtonName = okButtonName;
            vm.CancelButtonName = cancelButtonName;
            vm.DialogType = DialogType.Ask;
        });
    }

    public Task<DialogResult> ShowDeleteConfirmationAsync(string message, string title, string token = "")
    {
        // Only the OK caption is overridden to "Delete"; the cancel caption keeps the view model's
        // own value.
        return ShowAsync<DialogViews.SimpleDialog, SimpleDialogViewModel, DialogResult>(token, vm =>
        {
            vm.Title = title;
            vm.Message = message;
            vm.OkButtonName = "Delete";
            vm.DialogType = DialogType.Ask;
        });
    }

    public Task<DialogResult> ShowDialogAsync(string message, string title, string token = "")
    {
        // No DialogType is assigned here, so the dialog shows with the view model's default type
        // and a single "Done" caption.
        return ShowAsync<DialogViews.SimpleDialog, SimpleDialogViewModel, DialogResult>(token, vm =>
        {
            vm.Title = title;
            vm.Message = message;
            vm.OkButtonName = "Done";
        });
    }

    public Task<DialogResult> ShowErrorAsync(string message, string title = "Error", string token = "")
    {
        return ShowAsync<DialogViews.SimpleDialog, SimpleDialogViewModel, DialogResult>(token, vm =>
        {
            vm.Title = title;
            vm.Message = message;
            vm.OkButtonName = "Done";
            vm.DialogType = DialogType.Error;
        });
    }

    public Task<DialogResult> ShowErrorAsync(Exception exception, string message,
        string title = "Error", string token = "")
    {
        // Puts the caller's message first and the formatted exception text on the next line, then
        // reuses the string overload so title and token handling stay the same.
        return ShowErrorAsync(message + "\n" + CommonTools.PrintException(exception, 6, true, true), title, token);
    }

    /// <summary>
    /// Returns null when the dialog yields no password. A host route returns whatever that host's
    /// PushAsync produces.
    /// </summary>
    public async Task<SecureString?> ShowPasswordDialogAsync(string title = "Enter password", string token = "")
    {
        // Resolution AND construction happen on the same main thread so the dynamic host
        // can never pop between the route decision and Dialog.Show.
        await _joinableTaskContext.Factory.SwitchToMainThreadAsync();

        // Checks for an open host on the UI thread so the check cannot interleave with a shell
        // closing and popping its host.
        if (_hostStack.TryPeek(out var innermostHost))
        {
            // Builds the view directly, not through Dialog.Show, because a host displays the view
            // inside itself; the view model has to be taken from the auto-wired DataContext.
            var dialog = new DialogViews.RequestPasswordDialog();
            var vm = dialog.DataContext as RequestPasswordDialogViewModel
                     ?? throw new InvalidOperationException(
                         "RequestPasswordDialog did not auto-wire a RequestPasswordDialogViewModel. "
                         + "Ensure prism:ViewModelLocator.AutoWireViewModel=\"True\" on the View root.");
            vm.Title = title;
            return await innermostHost.PushAsync(vm, dialog);
        }

        // Fallback when no host is open. HandyControl shows the dialog under the token and
        // Initialize sets the title. Unlike ShowAsync, no host is pushed on this path.
        return await DialogExtension.GetResultAsync<SecureString?>(
            Dialog.Show<DialogViews.RequestPasswordDialog>(token)
                .Initialize<RequestPasswordDialogViewModel>(vm => vm.Title = title));
    }

    public async Task<PasswordWithRememberResult?> ShowPasswordWithRememberDialogAsync(
        int sessionDurationMinutes,
        string title = "Write Changes to Device?",
        string token = "",
        string? errorMessage = null,
        string? message = null,
        bool showRememberOption = true)
    {
        // Delegates to the request-based overload with the back button forced off, so a Back
        // outcome is not offered here.
        var result = await ShowPasswordDialogAsync(new AuthorizationDialogRequest
        {
            SessionDurationMinutes = sessionDurationMinutes,
            Title = title,
            Token = token,
            ErrorMessage = errorMessage,
            Message = message,
            ShowRememberOption = showRememberOption,
            ShowBackButton = false,
        });

        // Collapses every outcome except a confirmed entry with a password into null, including
        // Cancelled and a Confirmed result whose password is null.
        if (result.Outcome != AuthorizationDialogOutcome.Confirmed || result.Password is null)
            return null;

        return new PasswordWithRememberResult
        {
            Password = result.Password,
            RememberPassword = result.RememberPassword,
        };
    }

    /// <summary>
    /// Maps the dialog's raw result onto the three AuthorizationDialogResult cases, so callers
    /// never see a null result.
    /// </summary>
    public async Task<AuthorizationDialogResult> ShowPasswordDialogAsync(AuthorizationDialogRequest request)
    {
        var dialogResult = await ShowAsync<DialogViews.RequestPasswordWithRememberDialog,
                                           RequestPasswordWithRememberDialogViewModel,
                                           PasswordWithRememberDialogResult>(request.Token, vm =>
        {
            vm.SessionDurationMinutes = request.SessionDurationMinutes;
            vm.Title = request.Title;
            // A null request message falls back to the built-in prompt; an explicit empty string
            // is kept as is.
            vm.Message = request.Message ?? "To send these changes, please enter your password. Once confirmed, all data will be updated.";
            vm.ErrorMessage = request.ErrorMessage;
            vm.ShowRememberOption = request.ShowRememberOption;
            vm.ShowBackButton = request.ShowBackButton;

            // When the option is hidden, remember is forced off so a default or earlier true value
            // cannot be returned with the password.
            if (!request.ShowRememberOption)
                vm.RememberPassword = false;
        });

        // A null result, for example when the dialog closed without setting one, counts as
        // cancellation.
        if (dialogResult is null)
            return AuthorizationDialogResult.Cancelled();

        // Confirmed with a null password is not a confirmation: it falls through to Cancelled
        // along with any unlisted outcome.
        return dialogResult.Outcome switch
        {
            AuthorizationDialogOutcome.Confirmed when dialogResult.Password is not null
                => AuthorizationDialogResult.Confirm(dialogResult.Password, dialogResult.RememberPassword),
            AuthorizationDialogOutcome.Back
                => AuthorizationDialogResult.BackRequested(),
            _ => AuthorizationDialogResult.Cancelled(),
        };
    }

    /// <summary>
    /// Three-way prompt: yes maps to the OK button, no to the middle button and cancel to the
    /// cancel button, under the ComplexConfirmation type.
    /// </summary>
    public Task<DialogResult> ShowComplexConfirmationAsync(string message, string title,
        string yesButtonName = "Yes", string noButtonName = "No", string cancelButtonName = "Cancel",
        string token = "")
    {
        return ShowAsync<DialogViews.SimpleDialog, SimpleDialogViewModel, DialogResult>(token, vm =>
        {
            vm.Title = title;
            vm.Message = message;
            vm.OkButtonName = yesButtonName;
            vm.MiddleButtonName = noButtonName;
            vm.CancelButtonName = cancelButtonName;
            vm.DialogType = DialogType.ComplexConfirmation;
        });
    }

    // ========== Advanced Dialogs ==========

    public Task<CreateReportFormResult> ShowCreateReportFormAsync(string token = "")
    {
        // Seeds the report time with the local clock at the moment the dialog opens.
        return ShowAsync<DialogViews.CreateReportDialog, CreateReportDialogViewModel, CreateReportFormResult>(
            token, vm => vm.ReportDateTime = DateTime.Now);
    }

    public Task<bool> ShowViewReportDialogAsync(CommissioningReportDetail detail, string token = "")
    {
        return ShowAsync<DialogViews.ViewReportDialog, ViewReportDialogViewModel, bool>(token, vm =>
        {
            vm.Detail = detail;
            // The title embeds detail.Id, so detail must not be null or building the title throws.
            vm.Title = $"View Commissioning Report {detail.Id}";
        });
    }

    // ========== Alert Convenience Methods ==========

    public Task ShowSuccessAlertAsync(string message, string? description = null,
        string? actionText = null, System.Windows.Input.ICommand? actionCommand = null)
    {
        // Completes synchronously. The returned task only satisfies the async interface, and
        // awaiting it does not wait for the alert to close.
        _alertService.AddAlert(BuildAlert(AlertType.Success, message, description, actionText, actionCommand));
        return Task.CompletedTask;
    }

    public Task ShowErrorAlertAsync(string message, string? description = null,
        string? actionText = null, System.Windows.Input.ICommand? actionCommand = null)
    {
        _alertService.AddAlert(BuildAlert(AlertType.Error, message, description, actionText, actionCommand));
        return Task.CompletedTask;
    }

    public Task ShowWarningAlertAsync(string message, string? description = null,
        string? actionText = null, System.Windows.Input.ICommand? actionCommand = null)
    {
        _alertService.AddAlert(BuildAlert(AlertType.Warning, message, description, actionText, actionCommand));
        return Task.CompletedTask;
    }

    public Task ShowInfoAlertAsync(string message, string? description = null,
        string? actionText = null, System.Windows.Input.ICommand? actionCommand = null)
    {
        _alertService.AddAlert(BuildAlert(AlertType.Info, message, description, actionText, actionCommand));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Shared by the four alert methods. An action counts only when actionText is non-empty.
    /// Without one, any command passed in is dropped and the alert is not dismissible. Example:
    /// actionText "" with a command gives ActionText null, ActionCommand null, IsDismissible false.
    /// </summary>
    private static AlertItem BuildAlert(AlertType alertType, string message, string? description,
        string? actionText, System.Windows.Input.ICommand? actionCommand)
    {
        bool hasAction = !string.IsNullOrEmpty(actionText);
        return new AlertItem
        {
            AlertType = alertType,
            Title = message,
            Description = description,
            ActionText = hasAction ? actionText : null,
            ActionCommand = hasAction ? actionCommand : null,
            IsDismissible = hasAction,
        };
    }

    // ========== Firmware Dialog Methods ==========

    public Task<bool> ShowFirmwareFileSelectionApproveDialogAsync(string modelName, string currentVersion,
        string targetVersion, string token = "")
    {
        return ShowAsync<DialogViews.FirmwareFileSelectionApproveDialog,
                        FirmwareFileSelectionApproveDialogViewModel, bool>(token, vm =>
        {
            vm.TargetModelName = modelName;
            vm.CurrentVersion = currentVersion;
            vm.TargetVersion = targetVersion;
            // Starts the approval view in its non-uploading state whatever the view model's
            // defaults are.
            vm.IsUploading = false;
        });
    }

    /// <summary>
    /// Returns only once the dialog's view model exists. The dialog itself keeps running in a
    /// detached joinable task until it closes, and the caller drives it through the returned
    /// handle.
    /// </summary>
    public async Task<IFirmwareUpdateProgressDialogHandle> ShowFirmwareUpdateProgressDialogAsync(
        string fileName, string version, string token = "")
    {
        await _joinableTaskContext.Factory.SwitchToMainThreadAsync();
        // RunContinuationsAsynchronously keeps the caller's await from resuming inline inside the
        // Initialize callback that completes this source.
        var vmReadyTcs = new TaskCompletionSource<FirmwareUpdateProgressDialogViewModel>(
            TaskCreationOptions.RunContinuationsAsynchronously);

        // Without a caller token, register the main window under the named firmware token so
        // HandyControl replaces any stale firmware dialog. A caller-supplied token is kept as is.
        if (string.IsNullOrEmpty(token))
        {
            // With no main window there is nothing to register, so the token stays empty and the
            // default dialog container is used.
            var mainWindow = Application.Current?.MainWindow;
            if (mainWindow != null)
            {
                token = FirmwareProgressDialogToken;
                Dialog.Register(token, mainWindow);
            }
        }

        // Spawn a background task that shows the dialog and initializes its VM.
        _ = _joinableTaskContext.Factory.RunAsync(async () =>
        {
            // The task started here is not awaited. It remains suspended on the dialog's bool
            // result until the dialog closes, so this method's progress comes only through the
            // completion source.
            try
            {
                await _joinableTaskContext.Factory.SwitchToMainThreadAsync();

                // Shown before initialization, so the progress view briefly exists with whatever
                // values its view model starts with.
                var dialog = Dialog.Show<DialogViews.FirmwareUpdateProgressDialog>(token);

                // Every progress field is reset explicitly so the dialog starts at 0% in the Idle
                // phase with cancel enabled.
                await dialog.Initialize<FirmwareUpdateProgressDialogViewModel>(vm =>
                {
                    vm.FileName = fileName;
                    vm.Version = version;
                    vm.Percent = 0;
                    vm.Phase = Services.Interfaces.Modbus.Streaming.StreamingPhase.Idle;
                    vm.EstimatedTimeRemaining = null;
                    vm.CanCancel = true;
                    // The handle closes the dialog through this delegate on Dispose; it captures
                    // this specific dialog instance.
                    vm.CloseAction = () => dialog.Close();
                    // Completes the outer await from inside initialization, which hands the
                    // configured view model to the handle.
                    vmReadyTcs.TrySetResult(vm);
                }).GetResultAsync<bool>();
            }
            catch (Exception ex)
            {
                // Passes a failure to show or initialize to the waiting caller. If it comes after
                // TrySetResult already ran, this call has no effect.
                vmReadyTcs.TrySetException(ex);
            }
        });

        // Wait for VM to be initialized, then capture it locally
        var vm = await vmReadyTcs.Task.ConfigureAwait(continueOnCapturedContext: true);

        // The handle receives the same context, so later updates also get marshalled to the UI
        // thread.
        return new FirmwareUpdateProgressDialogHandle(vm, _joinableTaskContext);
    }

    // ========== Dataset Editor Dialog Methods ==========

    public Task<DatasetEditorResult> ShowDatasetEditorAsync(DatasetEditorRequest request, string token = "")
    {
        // Checked before the main-thread switch so a null request fails right away in the caller's
        // frame.
        if (request is null)
            throw new ArgumentNullException(nameof(request));

        return ShowAsync<DialogViews.DatasetEditorDialog, DatasetEditorDialogViewModel, DatasetEditorResult>(
            token, vm => vm.Configure(request));
    }

    // ========== Start Recording Dialog Methods ==========

    public Task<StartRecordingFormResult> ShowStartRecordingDialogAsync(
        StartRecordingDialogRequest request, string token = "")
    {
        if (request is null)
            throw new ArgumentNullException(nameof(request));

        // Same path as the dataset editor: the request is validated, then handed whole to the view
        // model's Configure.
        return ShowAsync<DialogViews.StartRecordingDialog, StartRecordingDialogViewModel, StartRecordingFormResult>(
            token, vm => vm.Configure(request));
    }

    // ========== Private Helper ==========

    /// <summary>
    /// Shows a dialog with proper main thread handling.
    /// Constructs the View on the main thread BEFORE Dialog.Show so its auto-wired ViewModel
    /// can be initialized first.
    /// </summary>
    private async Task<TResult> ShowAsync<TView, TVm, TResult>(string token, Action<TVm> init)
        where TView : FrameworkElement, new()
        where TVm : class, IDialogResultable<TResult>
    {
        // Everything after this runs on the UI thread, which is required both for constructing
        // TView and for reading the host stack.
        await _joinableTaskContext.Factory.SwitchToMainThreadAsync();

        // Constructing the view triggers view-model auto-wiring, so the view model exists before
        // the dialog is shown.
        var view = new TView();
        // Fails when auto-wiring is off or produced another type; without this init would have no
        // view model to configure.
        if (view.DataContext is not TVm vm)
            throw new InvalidOperationException(
                $"{typeof(TView).Name} did not auto-wire a {typeof(TVm).Name}. " +
                $"Ensure prism:ViewModelLocator.AutoWireViewModel=\"True\" on the View root.");

        // Runs before routing, so both the host path and the shell path display a fully configured
        // view model.
        init(vm);

        // Route through the innermost mounted host.
        if (_hostStack.TryPeek(out var innermostHost))
        {
            // The host shows the view in its own navigation and supplies the result; no new window
            // or shell is created on this path.
            return await innermostHost.PushAsync(vm, view);
        }

        // No host: a dynamic shell acts as the host while it is open.
        var shell = new DialogShell
        {
            OuterView = view,
            DataContext = vm,
        };

        // Pushed before Dialog.Show, so any dialog requested while the shell is open routes into
        // the shell's host. Disposing pops it again when the result arrives or the await throws.
        using (PushHost(shell.Host))
        {
            // HandyControl shows the shell under the token, and the await lasts until the view
            // model reports its result.
            return await Dialog.Show(shell, token).GetResultAsync<TResult>();
        }
    }

    /// <summary>
    /// Pushes a host as the innermost dialog host and returns a disposable that pops it.
    /// </summary>
    private IDisposable PushHost(NavigationHost host)
    {
        // Becomes the innermost route at once; the returned HostPopper is the only code here that
        // pops it.
        _hostStack.Push(host);
        return new HostPopper(_hostStack, host);
    }

    /// <summary>Test seam: push a host without creating a Prism view or a shell window.</summary>
    internal void PushHostForTest(NavigationHost host)
    {
        // Pushes without returning a popper, so this method never pops the host.
        if (host is null) throw new ArgumentNullException(nameof(host));
        _hostStack.Push(host);
    }

    /// <summary>
    /// Pops the host it pushed when disposed. Idempotent so the shell can also dispose defensively.
    /// </summary>
    private sealed class HostPopper : IDisposable
    {
        private readonly Stack<NavigationHost> _stack;
        private readonly NavigationHost _host;
        /// <summary>
        /// Guards against a second Dispose popping another host or notifying this host twice.
        /// </summary>
        private bool _disposed;

        public HostPopper(Stack<NavigationHost> stack, NavigationHost host)
        {
            _stack = stack;
            _host = host;
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            // Normal case: the host being closed is on top, so a single Pop restores the previous
            // host.
            if (_stack.Count > 0 && ReferenceEquals(_stack.Peek(), _host))
            {
                _stack.Pop();
            }
            else
            {
                // Out-of-order close — remove this host by identity to preserve the stack.
                var items = _stack.ToArray();
                // ToArray lists top first, so pushing back from the end rebuilds the original
                // order without this host. Example: bottom-to-top [A, B, C], disposing B gives [C,
                // B, A], and pushing A then C leaves [A, C].
                _stack.Clear();
                for (var i = items.Length - 1; i >= 0; i--)
                    if (!ReferenceEquals(items[i], _host)) _stack.Push(items[i]);
            }

            // Ensure in-flight navigation rooted in this host is abandoned even if the user
            // closed the shell directly without going through Close/Cancel first.
            _host.NotifyShellClosed();
        }
    }
}
