/*
 * Groups the connection descriptor, password parameter, new password and authorising password for
 * a password change; only ErrorMessage can be set after construction.
 */
using ModbusWrapper.Abstractions;
using RENVETRO.DataModels.DB;
using System.Security;

namespace RENVETRO.Services.Interfaces.Commands;

public sealed class ChangePasswordContext
{
    public required ConnectionDescriptor Descriptor { get; init; }

    public required Parameter PasswordParameter { get; init; }

    public required SecureString NewPassword { get; init; }

    public required SecureString AuthorizationPassword { get; init; }

    public string? ErrorMessage { get; set; }
}
