using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Office2010.Word;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

using RENVETRO.Services.Interfaces.Word;

using System.Globalization;
using Wordprocessing = DocumentFormat.OpenXml.Wordprocessing;

namespace RENVETRO.WordService;

/// <summary>
/// Parsing helpers for table data: limit cells are a number or a number with an "*" suffix; the asterisk is ignored.
/// </summary>
public static class LimitCellText
{
    /// <summary>
    /// Parses a limit cell. Accepts e.g. "8", " 8 ", or "8*"; only the numeric value is returned.
    /// </summary>
    public static bool TryParse(string? text, out double value)
    {
        // Value is reset first so callers see 0 whenever false is returned, including for null or
        // blank input.
        value = 0;
        if (string.IsNullOrWhiteSpace(text))
            return false;

        string trimmed = text.Trim();
        // Only one trailing asterisk is stripped; "8**" leaves "8*", which fails to parse.
        if (trimmed.EndsWith('*'))
            trimmed = trimmed[..^1].TrimEnd();

        // Invariant culture fixes "." as the decimal separator regardless of machine locale, so
        // "8.5" parses the same everywhere; a comma decimal like "8,5" fails.
        return double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }
}

/// <summary>
/// Word provider with table template helpers for compliance reports.
/// </summary>
public interface IIeee519WordProvider : IWordProvider
{
    // Table template helpers
    Task GenerateTableRowsAsync(string filePath, int rowCount, string[] placeholderNames, CancellationToken token);
    Task ClearPageBreaksAsync(string filePath, CancellationToken token);
    Task HighlightFailedComplianceRowsAsync(string filePath, CancellationToken token);
    Task HighlightFailedHarmonicRowsAsync(string filePath, CancellationToken token);
    Task HighlightFailedThdTddRowsAsync(string filePath, CancellationToken token);
    /// <summary>
    /// The seven day flags map to day1 through day7 in order; generateWeekly is passed separately
    /// from them.
    /// </summary>
    Task FilterTablesByDayAsync(string filePath, bool day1, bool day2, bool day3, bool day4, bool day5, bool day6, bool day7, bool generateWeekly, CancellationToken token);
    Task FilterTablesByEventTypeAsync(string filePath, bool voltageEnabled, bool currentEnabled, CancellationToken token);
    Task RemoveDetailedReportSectionAsync(string filePath, CancellationToken token);
}
