/*
 * Looks up a meter-property strategy by union tag; null when none matches.
 */
namespace RENVETRO.Services.Interfaces.Demo;

public interface IStrategyStorage
{
    IComplexMeterPropertyStrategy? GetStrategy(string unionTag);
}
