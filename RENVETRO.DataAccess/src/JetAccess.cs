using RENVETRO.Services.Interfaces.OptionsService;

namespace RENVETRO.DataAccess;

/// <summary>
/// The context on an Access (".mdb") data source; <see cref="DbAccess"/> picks the engine from the path.
/// </summary>
public class JetAccess(IOptionsProvider optionsProvider) : DbAccess(optionsProvider);
