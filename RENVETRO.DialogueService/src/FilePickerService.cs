/*
 * Shows a single-file open dialog on the UI thread whose filter lists the given extensions first
 * with a fallback to all files, and returns the chosen path or null if the user cancels.
 */
using Microsoft.VisualStudio.Threading;
using Microsoft.Win32;
using RENVETRO.Services.Interfaces.Files;

namespace RENVETRO.DialogueService;

public sealed class FilePickerService : IFilePickerService
{
    private readonly JoinableTaskContext _joinableTaskContext;

    public FilePickerService(JoinableTaskContext joinableTaskContext)
    {
        _joinableTaskContext = joinableTaskContext;
    }

    public async Task<string?> PickFileAsync(FilePickerFilter filter, string? title = null)
    {
        await _joinableTaskContext.Factory.SwitchToMainThreadAsync();

        // Each extension is prefixed with "*" and joined with ";", e.g. [".bin", ".hex"] gives
        // "*.bin;*.hex"; an empty list gives "*.*".
        var patterns = filter.Extensions.Length > 0
            ? string.Join(";", filter.Extensions.Select(ext => $"*{ext}"))
            : "*.*";

        var dialog = new OpenFileDialog
        {
            Title = title ?? "Open File",
            Filter = $"{filter.Description} ({patterns})|{patterns}|All files (*.*)|*.*",
            CheckFileExists = true,
            Multiselect = false
        };

        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }
}
