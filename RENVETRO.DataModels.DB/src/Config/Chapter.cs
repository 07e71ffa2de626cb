using RENVETRO.DataModels.DB;

namespace RENVETRO.DataModels.Config;

/// <summary>
/// A named group of related parameters within a view; each parameter carries this name as its ChapterName.
/// </summary>
public class Chapter
{
    public string Name { get; init; } = string.Empty;

    public IReadOnlyList<Parameter> Parameters { get; init; } = [];

    public override string ToString() => Name;
}
