/*
 * Contract for turning a device context into a scale factor and a display unit.
 */
namespace RENVETRO.ModbusService.Strategies;

public interface IUnitScaleStrategy
{
    double ResolveScale(UnitScaleContext context);
    string GetDisplayUnit(UnitScaleContext context);
}
