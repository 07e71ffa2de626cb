/*
 * Four navigation outcomes, where None is zero and so the default.
 */
namespace RENVETRO.Modules.Demo.XamlHelpers.UserControls;

public enum NavigationType
{
    None,
    Custom,
    Close,
    NavigatedFurther,
}
