/*
 * Maps unit code U4 to volts, with scale 1.0 when the PT ratio exceeds 1.0 and 0.1 otherwise.
 */
using RENVETRO.ModbusService.Attributes;

namespace RENVETRO.ModbusService.Strategies;

[UnitCode("U4")]
public sealed class V4VoltageScaleStrategy : IUnitScaleStrategy
{
    public double ResolveScale(UnitScaleContext context)
    {
        var highVoltage = context.PtRatio > 1.0;
        return highVoltage ? 1.0 : 0.1;
    }

    public string GetDisplayUnit(UnitScaleContext context)
    {
        return "V";
    }
}
