/*
 * Four file picker outcomes, where None is zero and so the default.
 */
namespace RENVETRO.Modules.Demo.ViewModels
{
    public enum FilePickerIssue
    {
        None,
        ModelMismatch,
        VersionUnknown,
        FileUnreadable,
    }
}
