namespace RENVETRO.DataModels.Config;

/// <summary>
/// A view of a meter model: the chapters of parameters it shows, in order.
/// </summary>
public class ViewFieldsCollection
{
    public string Name { get; init; } = string.Empty;

    public IReadOnlyList<Chapter> Chapters { get; init; } = [];

    public override string ToString() => Name;
}
