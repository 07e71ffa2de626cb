using ModbusWrapper.Abstractions;
using RENVETRO.CQRS;
using RENVETRO.DataModels.DB;
using System.Security;

namespace RENVETRO.Services.Interfaces.Commands;

/// <summary>
/// Device write that sets a new password; the dialog text asks the user for the Level 3 password.
/// </summary>
public class ChangePasswordCommand : IDeviceWriteCommand
{
    // ChangePasswordCommand requires authorization
    public bool ShowConfirmation => false;

    public required int DeviceId { get; init; }

    // Custom title/message must override the base interface so the dialog shows a meaningful label.
    public string AuthorizationDialogTitle => "Changes to passwords";
    /// <summary>
    /// Text shown by the authorization dialog in place of the interface's default wording.
    /// </summary>
    public string AuthorizationDialogMessage => "This action requires your Level 3 password.";
    /// <summary>
    /// The remember-password checkbox is hidden for this command.
    /// </summary>
    public bool ShowRememberOption => false;

    // Transport descriptor required to write the password parameter.
    public required ConnectionDescriptor Descriptor { get; init; }

    public required string ModelName { get; init; }

    public required Parameter PasswordParameter { get; init; }

    public required SecureString NewPassword { get; init; }
}
