/*
 * Maps unit code U2 to a fixed 0.01 scale shown in amperes, ignoring the context.
 */
using RENVETRO.ModbusService.Attributes;

namespace RENVETRO.ModbusService.Strategies;

[UnitCode("U2")]
public sealed class CurrentScaleStrategy : IUnitScaleStrategy
{
    public double ResolveScale(UnitScaleContext context)
    {
        return 0.01;
    }

    public string GetDisplayUnit(UnitScaleContext context)
    {
        return "A";
    }
}
