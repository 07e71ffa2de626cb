/*
 * Two monitor display modes, where Live is zero and so the default.
 */
namespace RENVETRO.Modules.Demo.ViewModels
{
    public enum RtDataMonitorViewMode
    {
        Live,
        Log
    }
}
