/*
 * Collects view references, each tying a parameter id to a chapter, meta type, access override and
 * display name.
 */
using System.Collections.Generic;

namespace T4Utils;

public record ViewReferenceData
{
    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    public List<ViewParameterReference> References { get; init; } = [];
}

public record ViewParameterReference
{
    public string ParameterId { get; init; } = default!;
    public string ChapterName { get; init; } = default!;
    public string MetaType { get; init; } = default!;
    public string RwOverride { get; init; } = default!;
    public string DisplayName { get; init; } = default!;
}
