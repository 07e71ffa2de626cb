namespace RENVETRO.RealTimeEngine;

/// <summary>
/// The outcome of the dataset editor: whether it was accepted, and the dataset it produced.
/// </summary>
public sealed class DatasetEditorResult
{
    public bool Accepted { get; init; }

    /// <summary>The created or edited dataset; null when cancelled.</summary>
    public DatasetDefinition? Dataset { get; init; }
}
