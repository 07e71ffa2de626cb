/*
 * Two discovery modes, where Manual is zero and so the default.
 */
namespace RENVETRO.Modules.Demo.ViewModels
{
    public enum DiscoveryType
    {
        Manual,
        Auto
    }
}
