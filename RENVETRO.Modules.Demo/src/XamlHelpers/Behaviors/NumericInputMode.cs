/*
 * Three numeric input modes, where None is zero and so the default.
 */
namespace RENVETRO.Modules.Demo.XamlHelpers.Behaviors;

public enum NumericInputMode
{
    None,
    Decimal,
    Integer
}
