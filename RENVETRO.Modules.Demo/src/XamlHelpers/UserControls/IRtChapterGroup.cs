/*
 * Exposes a nullable chapter name along with a start column index and a column span.
 */
namespace RENVETRO.Modules.Demo.XamlHelpers.UserControls
{
    public interface IRtChapterGroup
    {
        string? Chapter { get; }
        int StartColumnIndex { get; }
        int ColumnSpan { get; }
    }
}
