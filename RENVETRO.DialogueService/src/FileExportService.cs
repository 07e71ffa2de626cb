/*
 * Lets the user pick a save location and writes export data there, either a whole byte array or a
 * caller-supplied callback that writes to the opened file stream. Both overloads switch to the UI
 * thread, clean up the suggested name, add the format's extension when it is missing, and show a
 * SaveFileDialog. If the user cancels they return false without touching the disk. The byte
 * overload opens in the app's downloads folder and the stream overload on the Desktop.
 */
using Microsoft.VisualStudio.Threading;
using Microsoft.Win32;
using Renvetro.Storage;
using RENVETRO.Services.Interfaces.FileExport;
using System.IO;
using System.Text;

namespace RENVETRO.DialogueService;

public sealed class FileExportService : IFileExportService
{
    private readonly JoinableTaskContext _joinableTaskContext;
    private readonly IAppStorage _appStorage;

    public FileExportService(JoinableTaskContext joinableTaskContext, IAppStorage appStorage)
    {
        _joinableTaskContext = joinableTaskContext;
        _appStorage = appStorage;
    }

    public async Task<bool> ExportAsync(byte[] data, string suggestedName,
        ExportFormat format, string? dialogTitle = null)
    {
        // SaveFileDialog is modal UI and must be shown on the UI thread; the file write that
        // follows also stays on this context.
        await _joinableTaskContext.Factory.SwitchToMainThreadAsync();
        string safeName = SanitizeFileName(suggestedName);
        // Case-insensitive, so a name already ending in the extension with different casing is not
        // given a second copy.
        if (!safeName.EndsWith(format.Extension, StringComparison.OrdinalIgnoreCase))
            safeName += format.Extension;
        var dialog = new SaveFileDialog
        {
            Title = dialogTitle ?? "Export File",
            FileName = safeName,
            DefaultExt = format.Extension,
            Filter = $"{format.FilterDescription} ({format.FilterPattern})|{format.FilterPattern}|All files (*.*)|*.*",
            InitialDirectory = _appStorage.GetUserDownloadsLocator().GetFolderPath()
        };

        if (dialog.ShowDialog() != true)
            return false;

        // Overwrites any existing file at the chosen path; any I/O exception goes to the caller
        // after the dialog has closed.
        await File.WriteAllBytesAsync(dialog.FileName, data);
        return true;
    }

    public async Task<bool> ExportAsync(string suggestedName,
        ExportFormat format,
        Func<Stream, CancellationToken, Task> writeAsync,
        string? dialogTitle = null,
        CancellationToken cancellationToken = default)
    {
        // Checked before any UI is shown, so a null callback never opens a dialog.
        ArgumentNullException.ThrowIfNull(writeAsync);

        await _joinableTaskContext.Factory.SwitchToMainThreadAsync();
        string safeName = SanitizeFileName(suggestedName);
        if (!safeName.EndsWith(format.Extension, StringComparison.OrdinalIgnoreCase))
            safeName += format.Extension;

        var dialog = new SaveFileDialog
        {
            Title = dialogTitle ?? "Export File",
            FileName = safeName,
            DefaultExt = format.Extension,
            Filter = $"{format.FilterDescription} ({format.FilterPattern})|{format.FilterPattern}|All files (*.*)|*.*",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
        };

        if (dialog.ShowDialog() != true)
            return false;

        // FileMode.Create truncates an existing file and FileShare.None locks it while the
        // callback writes; await using disposes the stream even if writeAsync throws or is
        // cancelled.
        await using var stream = new FileStream(
            dialog.FileName,
            FileMode.Create,
            FileAccess.Write,
            FileShare.None,
            bufferSize: 64 * 1024,
            useAsync: true);

        // The callback owns cancellation; a token that fires mid-write leaves a partly written
        // file in place.
        await writeAsync(stream, cancellationToken);
        return true;
    }

    /// <summary>
    /// Replaces each character the platform forbids in file names with '_' and each en or em dash
    /// with '-'; every other character passes through. Example: "Q1/Q2 — log" becomes "Q1_Q2 -
    /// log".
    /// </summary>
    private static string SanitizeFileName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var sb = new StringBuilder(name.Length);

        foreach (char c in name)
        {
            if (Array.IndexOf(invalid, c) >= 0)
                sb.Append('_');
            else if (c == '\u2013' || c == '\u2014') // en dash + em dash → ASCII hyphen
                sb.Append('-');
            else
                sb.Append(c);
        }

        return sb.ToString();
    }
}
