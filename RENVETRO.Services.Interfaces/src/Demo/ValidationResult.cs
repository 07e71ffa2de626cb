/*
 * Carries a list of validation error messages, and a result is valid exactly when that list is
 * empty, as in the shared Valid instance.
 */
namespace RENVETRO.Services.Interfaces.Demo;

public sealed class ValidationResult
{
    public static readonly ValidationResult Valid = new(Array.Empty<string>());

    public ValidationResult(IReadOnlyList<string> errors)
    {
        Errors = errors ?? throw new ArgumentNullException(nameof(errors));
    }

    /// <summary>
    /// Wraps one message in a one-element list, and a null message throws ArgumentNullException
    /// before the list is built.
    /// </summary>
    public ValidationResult(string error)
        : this(new[] { error ?? throw new ArgumentNullException(nameof(error)) })
    { }

    public bool IsValid => Errors.Count == 0;
    public IReadOnlyList<string> Errors { get; }
}
