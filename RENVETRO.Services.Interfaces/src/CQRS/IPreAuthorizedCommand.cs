using System.Security;

namespace RENVETRO.CQRS;

/// <summary>
/// A command that may carry the caller's password, so no authorization dialog is needed.
/// </summary>
public interface IPreAuthorizedCommand
{
    /// <summary>
    /// Null when the command is to be authorized through the dialog.
    /// </summary>
    SecureString? PreAuthorizedPassword { get; }
}
