/*
 * Defines one validation error as a code, a message and an optional field name.
 */
namespace RENVETRO.RealTimeEngine
{
    public sealed record DataSetValidationError(string Code, string Message, string? Field = null);
}
