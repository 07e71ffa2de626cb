using RENVETRO.DataModels.DB;

namespace RENVETRO.DataModels.Config;

/// <summary>
/// A parameter as a view shows it.
/// </summary>
public class ViewParameter
{
    public Parameter Parameter { get; init; }
}
