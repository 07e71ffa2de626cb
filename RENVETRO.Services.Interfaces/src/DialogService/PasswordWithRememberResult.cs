/*
 * Pairs a password, held as a SecureString, with whether to remember it.
 */
using System.Security;

namespace RENVETRO.Services.Interfaces.DialogService;

public sealed class PasswordWithRememberResult
{
    public required SecureString Password { get; init; }
    public required bool RememberPassword { get; init; }
}
