using System.Security;
using RENVETRO.Services.Interfaces.DialogService;

namespace RENVETRO.DialogueService.ViewModels
{
    /// <summary>
    /// Result returned from PasswordWithRememberDialog.
    /// </summary>
    /// <param name="Outcome">The dialog outcome (OK, Cancel, Other).</param>
    /// <param name="Password">The entered password (only valid when Outcome is OK).</param>
    /// <param name="RememberPassword">Whether to store the password as default for this device type.</param>
    public record PasswordWithRememberDialogResult(
        AuthorizationDialogOutcome Outcome,
        SecureString? Password,
        bool RememberPassword);
}
