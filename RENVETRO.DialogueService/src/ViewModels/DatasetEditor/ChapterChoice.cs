namespace RENVETRO.DialogueService.ViewModels.DatasetEditor
{
    /// <summary>
    /// A single entry in the "Add to chapter" picker — a chapter the target device
    /// type defines that the open edit session does not yet use.
    /// </summary>
    /// <param name="Name">The chapter's internal key, written into parameter rows.</param>
    /// <param name="DisplayName">The chapter's label, shown to the commissioner.</param>
    public sealed record ChapterChoice(string Name, string DisplayName);
}
