namespace RENVETRO.Services.Interfaces.ResetDeviceLogs;

/// <summary>
/// A logical grouping that maps directly to one sub-tab in the UI
/// (e.g. "ILSi Sets", "Energy", "Shunts", "File Logs").
/// </summary>
public sealed class ResetSectionDefinition
{
    /// <summary>Unique identifier, e.g. "ILSISets" or "FileLogs".</summary>
    public required string SectionId { get; init; }

    /// <summary>Human-readable label displayed in the UI, e.g. "ILSi Sets".</summary>
    public required string Label { get; init; }

    /// <summary>The individual resettable items within this section.</summary>
    public required IReadOnlyList<ResetItemDefinition> Items { get; init; }
}
