namespace RENVETRO.ModbusService.Strategies;

/// <summary>
/// Immutable context carrying device-specific values needed for unit scale resolution.
/// </summary>
public sealed record UnitScaleContext(
    double PtRatio = 1.0,
    int EnergyDecimalPlaces = 0);
