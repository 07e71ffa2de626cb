/*
 * Exports a byte array, or whatever a callback writes to a stream, under a suggested name and
 * format; returns a success flag.
 */
namespace RENVETRO.Services.Interfaces.FileExport;

public interface IFileExportService
{
    Task<bool> ExportAsync(byte[] data, string suggestedName, ExportFormat format, string? dialogTitle = null);

    Task<bool> ExportAsync(
        string suggestedName,
        ExportFormat format,
        Func<Stream, CancellationToken, Task> writeAsync,
        string? dialogTitle = null,
        CancellationToken cancellationToken = default);
}
