/*
 * Pairs a licence status with the days remaining, and the Offline and InternalError presets carry
 * zero days.
 */
namespace RENVETRO.Services.Interfaces.License;

public readonly record struct LicenceStatusResult(
    LicenceStatus Status,
    int           DaysRemaining)
{
    public static LicenceStatusResult Offline { get; } = new(LicenceStatus.DeviceOffline, 0);

    public static LicenceStatusResult InternalError { get; } = new(LicenceStatus.InternalError, 0);
}
