namespace RENVETRO.Services.Interfaces.License;

/// <summary>
/// Service-boundary fold of the device's persisted <c>RENVETRO_LICENCE_VALIDATION_STATUS</c>
/// into the states the licence UI actually distinguishes. Keeps the EM strategy enum
/// (<c>LicenceSessionStrategy.LicenceStatus</c>) out of every VM / View / ViewModel
/// using declaration; the service maps via <c>FromEmStrategy</c> at the EM boundary.
/// </summary>
public enum LicenceStatus
{
    /// <summary>
    /// No licence state has been reported.
    /// </summary>
    None,
    NotValid,
    Temporary,
    Permanent,
    Expired,
    /// <summary>
    /// The device could not be read, unlike InternalError, which means the service itself failed.
    /// </summary>
    DeviceOffline,
    InternalError,

    /// <summary>
    /// Model exists in the parameter catalog but has no IEC 61850 licence support. Distinct from
    /// <see cref="InternalError"/> so genuine RENVETRO exceptions stay loud while expected
    /// "feature not relevant to this model" cases stay informational.
    /// </summary>
    NotSupported
}
