using RENVETRO.DataModels.DB;
using RENVETRO.Services.Interfaces.Demo;

namespace RENVETRO.Modules.Demo.Services
{
    /// <summary>
    /// Factory for creating validation strategies based on MetaType
    /// </summary>
    public interface IValidationStrategyFactory
    {
        /// <summary>
        /// Creates appropriate validation strategy for the given MetaType
        /// </summary>
        /// <param name="metaType">The MetaType value</param>
        /// <param name="configValue">The ConfigValue to validate</param>
        /// <returns>Validation strategy or null if no validation needed</returns>
        IValidationStrategy? Create(string? metaType, ConfigValue configValue);
    }
}
