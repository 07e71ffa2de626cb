/*
 * A closed set of export formats: the private constructor means only the Csv and Dataset instances
 * exist, each giving a file extension plus a filter description and pattern.
 */
namespace RENVETRO.Services.Interfaces.FileExport;

public sealed class ExportFormat
{
    public static readonly ExportFormat Csv = new(".csv", "CSV files", "*.csv");
    public static readonly ExportFormat Dataset = new(".ds", "Dataset files", "*.ds");

    private ExportFormat(string extension, string filterDescription, string filterPattern)
    {
        Extension = extension;
        FilterDescription = filterDescription;
        FilterPattern = filterPattern;
    }

    public string Extension { get; }
    public string FilterDescription { get; }
    public string FilterPattern { get; }
}
