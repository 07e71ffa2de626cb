using RENVETRO.Services.Interfaces.OptionsService;

namespace RENVETRO.DataAccess;

/// <summary>
/// The context on a SQLite (".db") data source; <see cref="DbAccess"/> picks the engine from the path.
/// </summary>
public class SqlAccess(IOptionsProvider optionsProvider) : DbAccess(optionsProvider);
