namespace RENVETRO.RealTimeEngine;

/// <summary>
/// A named set of real-time values polled together: the RTDS groups it takes and how many records it keeps.
/// </summary>
public sealed class DatasetDefinition
{
    /// <summary>Unique ignoring case.</summary>
    public required string Name { get; init; }

    /// <summary>Number of records kept per dataset snapshot.</summary>
    public int Depth { get; init; }

    public IReadOnlyList<DatasetChapter> Chapters { get; init; } = [];
}

/// <summary>
/// One RTDS group of a dataset: the whole group when <see cref="Parameters"/> is null, else the listed parameter ids.
/// </summary>
public sealed class DatasetChapter
{
    public required string Chapter { get; init; }

    public IReadOnlyList<string>? Parameters { get; init; }
}
