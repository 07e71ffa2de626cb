/*
 * Three section result states, where None is zero and so the default.
 */
namespace RENVETRO.Modules.Demo.ViewModels.ResetDeviceLogs;

public enum ResetSectionStatus
{
    None,
    Success,
    Error
}
