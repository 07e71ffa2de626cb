/*
 * Describes a file picker filter as a description plus its allowed extensions.
 */
namespace RENVETRO.Services.Interfaces.Files;

public sealed record FilePickerFilter(
    string    Description,
    string[]  Extensions);
