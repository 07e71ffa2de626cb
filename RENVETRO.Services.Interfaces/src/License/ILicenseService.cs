using ModbusWrapper.Abstractions;

namespace RENVETRO.Services.Interfaces.License;

/// <summary>
/// Reads the device's current licence seed + validation state and resolves the licence code
/// that should be sent back to unlock it. Combines the EM-side <c>IModbusMasterExtension</c>
/// session primitives with the local RENVETRO licence-code database (the shipped
/// <c>RENVETRO_LICENCE_TEST_v101010.db</c> for most models, or downloaded
/// <c>LIC_SB3_*.db</c> / <c>RENVETRO_LICENCE_OPUS_*.db</c> files for variant-gated model families),
/// so callers see one well-shaped read/resolve surface rather than having to coordinate the
/// general-local-lookup-with-optional-online-override flow themselves.
/// </summary>
public interface ILicenseService
{
    /// <summary>
    /// Reads the device's seed + licence state, resolves the matching code from the local
    /// RENVETRO licence DB (or from the remote licence server when the local DB has no match),
    /// and returns a status snapshot. Does NOT send anything to the device.
    /// </summary>
    Task<LicenceStatusResult> GetLicenseStatusAsync(
        ConnectionDescriptor descriptor,
        string modelName,
        CancellationToken cancellationToken = default);
}
