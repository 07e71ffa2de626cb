/*
 * Four banner kinds, where Info is zero, so an unset value reads as Info.
 */
namespace RENVETRO.Modules.Demo.XamlHelpers.UserControls
{
    public enum BannerType
    {
        Info,
        Success,
        Error,
        Warning
    }
}
