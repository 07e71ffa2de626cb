/*
 * Maps unit code U5 to kWh, with a scale set by the device's energy decimal places.
 */
using RENVETRO.ModbusService.Attributes;

namespace RENVETRO.ModbusService.Strategies;

[UnitCode("U5")]
public sealed class EnergyScaleStrategy : IUnitScaleStrategy
{
    public double ResolveScale(UnitScaleContext context)
    {
        // Clamped to 0..3, so 2 gives 0.01, 5 gives 0.001 and -1 gives 1.0.
        var decimalPlaces = Math.Max(0, Math.Min(3, context.EnergyDecimalPlaces));
        return Math.Pow(10.0, -decimalPlaces);
    }

    public string GetDisplayUnit(UnitScaleContext context)
    {
        return "kWh";
    }
}
