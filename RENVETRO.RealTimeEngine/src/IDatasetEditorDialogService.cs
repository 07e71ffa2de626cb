namespace RENVETRO.RealTimeEngine;

/// <summary>
/// Presentation contract for creating and editing user datasets.
/// </summary>
public interface IDatasetEditorDialogService
{
    /// <summary>
    /// The token parameter defaults to an empty string, so callers may omit it.
    /// </summary>
    Task<DatasetEditorResult> ShowDatasetEditorAsync(DatasetEditorRequest request, string token = "");
}
