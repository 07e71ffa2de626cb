using Renvetro.Utils.Enums;
using RENVETRO.DataModels.DB;
using System.Security;
using System.Windows.Input;

namespace RENVETRO.Services.Interfaces.DialogService;

/// <summary>
/// Modal dialogs and toast alerts. The string token names the logical window, so the modal mounts
/// inside the right device window.
/// </summary>
public interface ICustomDialogService
{
    /// <summary>
    /// Asynchronous version of message window with customizable message, title, and buttons
    /// </summary>
    /// <param name="message">The text message to display</param>
    /// <param name="title">The title of the window</param>
    /// <param name="okButtonName">Custom text for the OK button (default: "Yes")</param>
    /// <param name="cancelButtonName">Custom text for the Cancel button (default: "No")</param>
    /// <param name="token"></param>
    /// <returns>DialogResult.OK if OK clicked, DialogResult.Cancel if Cancelled</returns>
    Task<DialogResult> ShowConfirmationAsync(string message, string title, string okButtonName = "Yes", string cancelButtonName = "No", string token = "");

    /// <summary>
    /// Asynchronous version of message window with complex confirmation options
    /// </summary>
    /// <param name="message">The text message to display</param>
    /// <param name="title">The title of the window</param>
    /// <param name="yesButtonName">Custom text for the Yes button (default: "Yes")</param>
    /// <param name="noButtonName">Custom text for the No button (default: "No")</param>
    /// <param name="cancelButtonName">Custom text for the Cancel button (default: "Cancel")</param>
    /// <param name="token"></param>
    /// <returns>DialogResult indicating user choice</returns>
    Task<DialogResult> ShowComplexConfirmationAsync(string message, string title, string yesButtonName = "Yes", string noButtonName = "No", string cancelButtonName = "Cancel", string token = "");

    /// <summary>
    /// Asynchronous version of delete confirmation dialog
    /// </summary>
    /// <param name="message">The delete message to display</param>
    /// <param name="title">The title of the window</param>
    /// <param name="token"></param>
    /// <returns>DialogResult indicating whether the user confirmed the deletion</returns>
    Task<DialogResult> ShowDeleteConfirmationAsync(string message, string title, string token = "");

    /// <summary>
    /// Asynchronous version of simple message display
    /// </summary>
    /// <param name="message">The message to display</param>
    /// <param name="title">The title of the window</param>
    /// <param name="token"></param>
    /// <returns>DialogResult.OK if user clicks OK</returns>
    Task<DialogResult> ShowDialogAsync(string message, string title, string token = "");

    /// <summary>
    /// Asynchronous version of error message display
    /// </summary>
    /// <param name="message">The error message to display</param>
    /// <param name="title">The title of the error window (optional, defaults to "Error")</param>
    /// <param name="token"></param>
    /// <returns>DialogResult.OK if user clicks OK</returns>
    Task<DialogResult> ShowErrorAsync(string message, string title = "Error", string token = "");

    /// <summary>
    /// Error dialog that also receives the exception behind the failure, alongside the user-facing
    /// message.
    /// </summary>
    Task<DialogResult> ShowErrorAsync(Exception exception, string message, string title = "Error", string token = "");

    /// <summary>
    /// Asynchronous version of password input dialog
    /// </summary>
    /// <param name="title">The title of the modal window (optional, defaults to "Enter password")</param>
    /// <param name="token"></param>
    /// <returns>The entered password as SecureString, or null if cancelled</returns>
    Task<SecureString?> ShowPasswordDialogAsync(string title = "Enter password", string token = "");

    /// <summary>
    /// Asynchronous version of password input dialog with remember password option
    /// </summary>
    /// <param name="sessionDurationMinutes">The session duration in minutes</param>
    /// <param name="title">The title of the modal window (optional)</param>
    /// <param name="token"></param>
    /// <param name="errorMessage">Optional error message to display (for validation errors)</param>
    /// <param name="message">Optional informational message</param>
    /// <param name="showRememberOption">Defaults to true; pass false to hide the remember-password checkbox</param>
    /// <returns>The dialog result</returns>
    Task<PasswordWithRememberResult> ShowPasswordWithRememberDialogAsync(int sessionDurationMinutes,
        string title = "Write Changes to Device?", string token = "", string? errorMessage = null,
        string? message = null, bool showRememberOption = true);

    /// <summary>
    /// Authorization-proceed dialog with an optional Back button. Renders the modal and
    /// resolves with the outcome.
    /// </summary>
    Task<AuthorizationDialogResult> ShowPasswordDialogAsync(AuthorizationDialogRequest request);

    /// <summary>
    /// Shows a success alert with optional title, description and an optional hyperlink action.
    /// The alert auto-dismisses after 5 seconds.
    /// </summary>
    /// <param name="message">Short, single-line primary text shown in bold.</param>
    /// <param name="description">Optional secondary text shown below the title.</param>
    /// <param name="actionText">Optional hyperlink label. Pair with <paramref name="actionCommand"/>.</param>
    /// <param name="actionCommand">Optional command invoked when the hyperlink is clicked.</param>
    Task ShowSuccessAlertAsync(string message, string? description = null,
        string? actionText = null, ICommand? actionCommand = null);

    /// <summary>
    /// Shows an error alert with optional title, description and an optional hyperlink action.
    /// The alert auto-dismisses after 5 seconds.
    /// </summary>
    /// <param name="message">Short, single-line primary text shown in bold.</param>
    /// <param name="description">Optional secondary text shown below the title.</param>
    /// <param name="actionText">Optional hyperlink label. Pair with <paramref name="actionCommand"/>.</param>
    /// <param name="actionCommand">Optional command invoked when the hyperlink is clicked.</param>
    Task ShowErrorAlertAsync(string message, string? description = null,
        string? actionText = null, ICommand? actionCommand = null);

    /// <summary>
    /// Warning alert with the same optional description and hyperlink action as the success and
    /// error alerts.
    /// </summary>
    Task ShowWarningAlertAsync(string message, string? description = null, string? actionText = null,
        ICommand? actionCommand = null);

    /// <summary>
    /// Informational alert with the same optional description and hyperlink action as the other
    /// alerts.
    /// </summary>
    Task ShowInfoAlertAsync(string message, string? description = null, string? actionText = null,
        ICommand? actionCommand = null);

    /// <summary>
    /// Shows the modal dialog used to create a commissioning report. Hosts a
    /// <c>CommissioningReportViewModel</c> in create-mode and resolves with the collected
    /// Operator name, optional Customer and Device-selection rows when the user confirms,
    /// or <c>null</c> when the dialog is dismissed without committing.
    /// </summary>
    /// <param name="token">Logical window token; forwarded to <c>NavigationRequest.Token</c>
    /// so the modal mounts inside the owning device window's tab host.</param>
    Task<CreateReportFormResult?> ShowCreateReportFormAsync(string token = "");

    /// <summary>
    /// Shows a read-only modal dialog displaying a commissioning report's metadata header and
    /// findings list. Hosts a <c>CommissioningReportDetailViewModel</c>. Returns <c>true</c>
    /// when the user clicks Export, <c>false</c> when dismissed without export.
    /// </summary>
    /// <param name="detail">Report detail returned by
    /// <c>ICommissioningReportService.GetReportDetailAsync</c> for a single row.</param>
    /// <param name="token">Logical window token; forwarded to
    /// <c>NavigationRequest.Token</c> so the modal mounts inside the owning
    /// device window's tab host.</param>
    Task<bool> ShowViewReportDialogAsync(CommissioningReportDetail detail,
        string token = "");

    /// <summary>
    /// Shows the Start New Recording modal. Resolves with the form result when the user clicks
    /// Start Recording, or <c>null</c> when cancelled.
    /// </summary>
    /// <param name="request">Display context for the modal (device name, address, mode, stop reason, interval).</param>
    /// <param name="token">Forwards to <c>NavigationRequest.Token</c> so the modal mounts inside the owning device window's tab host.</param>
    Task<StartRecordingFormResult?> ShowStartRecordingDialogAsync(StartRecordingDialogRequest request, string token = "");

    /// <summary>
    /// Shows the modal firmware-update progress dialog and returns the control handle the caller
    /// uses to drive phase changes, ETA updates, completion, and failure transitions.
    /// </summary>
    /// <param name="fileName">Short label displayed in the header (typically the picked file name).</param>
    /// <param name="version">Version string displayed under the device name in the header.</param>
    /// <param name="token">Forwards to <c>NavigationRequest.Token</c> to pin the modal
    /// inside the originating device window's tab host.</param>
    Task<IFirmwareUpdateProgressDialogHandle> ShowFirmwareUpdateProgressDialogAsync(string fileName, string version, string token = "");

    /// <summary>
    /// Shows the modal firmware-file selection approve dialog and returns the operator's explicit
    /// confirmation. Hosts a <c>FirmwareFileSelectionApproveDialogViewModel</c>; resolves
    /// <c>true</c> when the user clicks Upload Firmware, <c>false</c> when dismissed without
    /// confirming.
    /// </summary>
    /// <param name="modelName">Meter model name shown next to the device identity.</param>
    /// <param name="currentVersion">Firmware version the device is currently running.</param>
    /// <param name="targetVersion">Firmware version parsed from the picked file.</param>
    /// <param name="token">Forwards to <c>NavigationRequest.Token</c> so the modal mounts inside the originating device window's tab host.</param>
    Task<bool> ShowFirmwareFileSelectionApproveDialogAsync(string modelName, string currentVersion, string targetVersion, string token = "");
}
