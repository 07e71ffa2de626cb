using RENVETRO.DataAccess;
using RENVETRO.Services.Interfaces.OptionsService;

namespace RENVETRO.DataService.Repositories;

/// <summary>
/// Creates runtime database contexts for best-effort recording sessions.
/// </summary>
public sealed class RecordingDbContextFactory : IRecordingDbContextFactory
{
    private readonly IOptionsProvider _optionsProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="RecordingDbContextFactory"/> class.
    /// </summary>
    /// <param name="optionsProvider">RENVETRO options provider used to resolve connection strings and database provider.</param>
    public RecordingDbContextFactory(IOptionsProvider optionsProvider)
    {
        // Fails at construction so a missing provider is not first seen when a recording session
        // opens.
        _optionsProvider = optionsProvider ?? throw new ArgumentNullException(nameof(optionsProvider));
    }

    /// <inheritdoc />
    public DbAccess Create()
    {
        // Each call returns a new context chosen by the engine check at that moment; the caller
        // owns it and must dispose it.
        return DbAccess.IsJet()
            ? new JetAccess(_optionsProvider)
            : new SqlAccess(_optionsProvider);
    }
}
