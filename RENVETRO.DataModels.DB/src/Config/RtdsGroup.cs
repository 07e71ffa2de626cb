namespace RENVETRO.DataModels.Config;

/// <summary>
/// A real-time data-set (RTDS) group: a named group of measured values a dataset polls together.
/// </summary>
public class RtdsGroup
{
    public string Name { get; init; } = string.Empty;

    public override string ToString() => Name;
}
