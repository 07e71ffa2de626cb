/*
 * Result of the authorization dialog, built through three factories, one for each outcome:
 * cancelled, back requested or confirmed. Only Confirm sets Password and RememberPassword, so the
 * other two leave Password null and RememberPassword false.
 */
using System.Security;

namespace RENVETRO.Services.Interfaces.DialogService;

public sealed class AuthorizationDialogResult
{
    public static AuthorizationDialogResult Cancelled()
    {
        return new AuthorizationDialogResult { Outcome = AuthorizationDialogOutcome.Cancelled };
    }

    public static AuthorizationDialogResult BackRequested()
    {
        return new AuthorizationDialogResult { Outcome = AuthorizationDialogOutcome.Back };
    }

    public static AuthorizationDialogResult Confirm(SecureString password, bool rememberPassword)
    {
        return new AuthorizationDialogResult
        {
            Outcome = AuthorizationDialogOutcome.Confirmed,
            Password = password,
            RememberPassword = rememberPassword
        };
    }

    /// <summary>
    /// Outcome is required, so any initializer outside the factories must set it as well.
    /// </summary>
    public required AuthorizationDialogOutcome Outcome { get; init; }
    public SecureString? Password { get; init; }
    public bool RememberPassword { get; init; }
}
