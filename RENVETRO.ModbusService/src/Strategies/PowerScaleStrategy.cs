/*
 * Maps unit code U3 by PT ratio: above 1.0 it gives scale 1.0 in kW, otherwise 1000.0 in W.
 */
using RENVETRO.ModbusService.Attributes;

namespace RENVETRO.ModbusService.Strategies;

[UnitCode("U3")]
public sealed class PowerScaleStrategy : IUnitScaleStrategy
{
    public double ResolveScale(UnitScaleContext context)
    {
        var highVoltage = context.PtRatio > 1.0;
        return highVoltage ? 1.0 : 1000.0;
    }

    public string GetDisplayUnit(UnitScaleContext context)
    {
        return context.PtRatio > 1.0 ? "kW" : "W";
    }
}
