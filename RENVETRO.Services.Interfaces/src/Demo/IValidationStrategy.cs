/*
 * Validates an optional value and reports the outcome as a ValidationResult.
 */
namespace RENVETRO.Services.Interfaces.Demo;

public interface IValidationStrategy
{
    ValidationResult Validate(object? value);
}
