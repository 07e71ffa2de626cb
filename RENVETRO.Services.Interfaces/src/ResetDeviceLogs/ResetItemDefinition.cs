namespace RENVETRO.Services.Interfaces.ResetDeviceLogs;

/// <summary>
/// A single resettable item, e.g. "ILSi 1", "Recent Readings", "Events-1".
/// </summary>
public sealed class ResetItemDefinition
{
    /// <summary>
    /// Unique identifier for this item.
    /// Composed as "{deviceId}:{sectionId}:{itemId}" to guarantee uniqueness across devices.
    /// </summary>
    public required string ItemId { get; init; }

    /// <summary>Human-readable label displayed in the UI, e.g. "ILSi 1", "Events-5".</summary>
    public required string Label { get; init; }

    /// <summary>Describes how this item is executed against the device.</summary>
    public required ResetOperationType OperationType { get; init; }
}
