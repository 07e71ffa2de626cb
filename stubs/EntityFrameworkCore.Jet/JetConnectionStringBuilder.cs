// Stand-in for EntityFrameworkCore.Jet.Data (the Access engine's ADO.NET layer of EntityFrameworkCore.Jet), which no registry
// serves and which runs on Windows only. Only the members DbAccess calls: the connection string's "Provider" and "Data Source".
using System.Data.Common;

namespace EntityFrameworkCore.Jet.Data;

/// <summary>How the Access engine is reached.</summary>
public enum DataAccessProviderType
{
    OleDb
}

/// <summary>Builds "Provider=…;Data Source=…".</summary>
public class JetConnectionStringBuilder : DbConnectionStringBuilder
{
    public JetConnectionStringBuilder(DataAccessProviderType providerType)
    {
        ProviderType = providerType;
    }

    public DataAccessProviderType ProviderType { get; }

    public string? Provider
    {
        get => TryGetValue("Provider", out var value) ? value as string : null;
        set => this["Provider"] = value;
    }

    public string? DataSource
    {
        get => TryGetValue("Data Source", out var value) ? value as string : null;
        set => this["Data Source"] = value;
    }
}
