/*
 * Picks a file matching a filter, with an optional dialog title; the resulting string may be null.
 */
namespace RENVETRO.Services.Interfaces.Files;

public interface IFilePickerService
{
    Task<string?> PickFileAsync(FilePickerFilter filter, string? title = null);
}
