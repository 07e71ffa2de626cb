/*
 * Holds two scaling values, each stamped with the UTC time its Set method stored it; the Expired
 * checks compare that age against a TTL the caller passes in.
 */
namespace RENVETRO.ModbusService;

/// <summary>
/// Per-device cache of scaling values (PT ratio and energy decimal places) with the time each was read.
/// </summary>
internal sealed class DeviceScaleCache
{
    public double? PtRatio { get; set; }

    public DateTime? PtRatioReadUtc { get; set; }

    public int? EnergyDecimalPlaces { get; set; }

    public DateTime? EnergyDecimalPlacesReadUtc { get; set; }

    public bool IsPtRatioExpired(TimeSpan ttl)
    {
        // The comparison is strict: a value stored at 10:00 with a 5-minute TTL is still fresh at
        // exactly 10:05.
        if (PtRatio.HasValue && PtRatioReadUtc.HasValue)
            return DateTime.UtcNow - PtRatioReadUtc.Value > ttl;

        // A missing value or timestamp counts as expired, so an empty cache always reports
        // expired.
        return true;
    }

    public bool IsEnergyDecimalPlacesExpired(TimeSpan ttl)
    {
        if (EnergyDecimalPlaces.HasValue && EnergyDecimalPlacesReadUtc.HasValue)
            return DateTime.UtcNow - EnergyDecimalPlacesReadUtc.Value > ttl;

        return true;
    }

    public void SetPtRatio(double value)
    {
        PtRatio = value;
        PtRatioReadUtc = DateTime.UtcNow;
    }

    public void SetEnergyDecimalPlaces(int value)
    {
        EnergyDecimalPlaces = value;
        EnergyDecimalPlacesReadUtc = DateTime.UtcNow;
    }
}
