/*
 * Builds the already-added device lookup asynchronously, with optional cancellation.
 */
namespace RENVETRO.Services.Interfaces.DiscoveryLookup;

public interface IExistingDeviceLookupService
{
    Task<IExistingDeviceLookup> CreateLookupAsync(CancellationToken cancellationToken = default);
}
