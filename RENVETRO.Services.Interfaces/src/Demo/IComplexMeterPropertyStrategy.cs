/*
 * Builds one data object from parameter-value pairs and renders it back as text per parameter.
 */
using RENVETRO.DataModels.DB;

namespace RENVETRO.Services.Interfaces.Demo;

public interface IComplexMeterPropertyStrategy
{
    object CreateData(IReadOnlyList<(Parameter, ConfigValue)> values);

    string ParseData(object data, Parameter parameter);
}
