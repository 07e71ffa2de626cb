using ModbusWrapper.Abstractions;
using RENVETRO.CQRS;
using RENVETRO.DataModels.DB;

namespace RENVETRO.Services.Interfaces.Commands;

/// <summary>
/// Writes a batch of configuration values; always shows a confirmation before the write.
/// </summary>
public class WriteParametersCommand : IDeviceWriteCommand
{
    // Implements IDeviceWriteCommand with node-specific logic
    public bool ShowConfirmation => true;

    public required int DeviceId { get; init; }

    // Pre-resolved transport descriptor. Lets the handler call IModbusMaster.Write directly
    // without re-consulting the app-wide RenvetroAppManager.Instance.Service.Descriptor (which a sibling
    // window can flip mid-write via ~3 second switch ticks).
    public required ConnectionDescriptor Descriptor { get; init; }

    // Device model name to be used for filtering strategies in handlers
    public required string ModelName { get; init; }

    /// <summary>
    /// Values written in one commit over Descriptor; any handover waits until all of them succeed.
    /// </summary>
    public required IReadOnlyList<ConfigValue> Parameters { get; init; }

    // Optional pre-write transport handover. VM computes these from the actual written set;
    // the handler performs the in-write transport handover (close old transport, settle, swap
    // connection fields, refresh Constants.ActiveConnectionName) only AFTER all ConfigValues
    // land at the device, so the commit itself runs over the still-live old transport — a
    // failed write leaves the connection untouched.
    public ActiveConnectionHandoverRequest? HandoverRequest { get; init; }
}
