namespace RENVETRO.RealTimeEngine;

/// <summary>
/// What the dataset editor opens on: the mode, the dataset to show or edit, and the meter model its parameters come from.
/// </summary>
public sealed class DatasetEditorRequest
{
    public DatasetEditorMode Mode { get; init; }

    /// <summary>The dataset to view or edit; null when creating one.</summary>
    public DatasetDefinition? Dataset { get; init; }

    /// <summary>Model whose RTDS groups the editor offers.</summary>
    public required string ModelName { get; init; }

    /// <summary>Model the dataset was authored for, used when an id is not found on <see cref="ModelName"/>.</summary>
    public string? SourceModel { get; init; }

    /// <summary>Names already taken by other datasets.</summary>
    public IReadOnlyCollection<string> ExistingNames { get; init; } = [];
}
