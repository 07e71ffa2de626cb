using ModbusWrapper.Abstractions;
using RENVETRO.CQRS;
using RENVETRO.DataModels.DB;

namespace RENVETRO.Services.Interfaces.Commands;

/// <summary>
/// Device write that sends a user-entered licence code after reading the device seed.
/// </summary>
public sealed class SendLicenseCodeCommand : IDeviceWriteCommand
{
    // Dedicated license-code view confirms inline within the form; no separate dialog here.
    public bool ShowConfirmation => false;

    public required int DeviceId { get; init; }

    // Transport descriptor — the handler reads the seed parameter and writes the code via
    // RenvetroAppManager.Instance.Service (device-write path). Not threaded through to EM's low-level
    // session primitives.
    public required ConnectionDescriptor Descriptor { get; init; }

    public required string ModelName { get; init; }

    // 16-digit numeric value entered by the user. ulong to cleanly encompass the full 16-decimal
    // range ("9999999999999999" > uint.MaxValue) without precision loss.
    public required ulong LicenseCode { get; init; }
}
