namespace RENVETRO.Services.Interfaces.ResetDeviceLogs;

/// <summary>The returned, evaluated result for the Reset Operation.</summary>
public sealed class ResetExecutionResult
{
    /// <summary>The results of every processed section.</summary>
    public required IReadOnlyList<SectionResetResult> SectionResults { get; init; }

    /// <summary>True when every section succeeded.</summary>
    public bool AllSucceeded => SectionResults.All(s => s.AllSucceeded);

    /// <summary>True when at least one section had a successful item.</summary>
    public bool AnySucceeded => SectionResults.Any(s => s.AnySucceeded);
}

/// <summary>The section result to be propagated.</summary>
public sealed class SectionResetResult
{
    /// <summary>Section identifier.</summary>
    public required string SectionId { get; init; }

    /// <summary>The results of the items within this section.</summary>
    public required IReadOnlyList<ItemResetResult> ItemResults { get; init; }

    /// <summary>This helps on our behalf in order to check all things went ok.</summary>
    public bool AllSucceeded => ItemResults.All(i => i.IsSuccess);

    /// <summary>This helps on our behalf in order to check partial success.</summary>
    public bool AnySucceeded => ItemResults.Any(i => i.IsSuccess);
}

/// <summary>Represents the result of a per-item-basis execution.</summary>
public sealed class ItemResetResult
{
    /// <summary>Item identifier.</summary>
    public required string ItemId { get; init; }

    /// <summary>Whether the item was reset successfully.</summary>
    public required bool IsSuccess { get; init; }

    /// <summary>The error description when the reset failed.</summary>
    public string? ErrorMessage { get; init; }
}
