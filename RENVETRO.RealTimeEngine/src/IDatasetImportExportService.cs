namespace RENVETRO.RealTimeEngine;

/// <summary>
/// Client-side dataset import/export outside the monitoring shell.
/// </summary>
public interface IDatasetImportExportService
{
    /// <summary>
    /// Result is a bool success flag; import returns null when no dataset is produced.
    /// </summary>
    Task<bool> ExportAsync(DatasetDefinition dataset);
    Task<DatasetDefinition?> ImportAsync();
}
