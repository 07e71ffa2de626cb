namespace RENVETRO.Services.Interfaces.ResetDeviceLogs;

/// <summary>
/// Describes a single reset operation to perform against one device.
/// </summary>
public sealed class ResetRequest
{
    /// <summary>The internal device ID as registered with IModbusProvider.</summary>
    public required int DeviceId { get; init; }

    /// <summary>Used to look up the correct ModbusQuery and to locate .DAT files for file deletion.</summary>
    public required string ModelName { get; init; }

    /// <summary>The items the user has ticked for reset in this operation.</summary>
    public required IReadOnlyList<SelectedResetItem> SelectedItems { get; init; }
}
