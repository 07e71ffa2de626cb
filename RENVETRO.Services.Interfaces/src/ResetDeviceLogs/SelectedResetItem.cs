namespace RENVETRO.Services.Interfaces.ResetDeviceLogs;

/// <summary>
/// An item that has been explicitly selected (ticked) by the user for reset.
/// </summary>
public sealed class SelectedResetItem
{
    /// <summary>Section identifier, e.g. "ILSISets".</summary>
    public required string SectionId { get; init; }

    /// <summary>Item identifier, e.g. "ILSi1".</summary>
    public required string ItemId { get; init; }

    /// <summary>Determines how this item is executed.</summary>
    public required ResetOperationType Operation { get; init; }
}
