namespace IEEE519.Modules.MainModule.ViewModels;

/// <summary>
/// Immutable presentation row in the results grid. One per analyzed channel statistic.
/// </summary>
/// <param name="Parameter">Channel name as displayed.</param>
/// <param name="StatisticType">Display name of the statistic this row represents.</param>
/// <param name="Count">Number of data points.</param>
/// <param name="FlaggedDataCount">Number of flagged data points.</param>
/// <param name="Average">Average value of the channel.</param>
/// <param name="Min">Minimum value of the channel.</param>
/// <param name="Max">Maximum value of the channel.</param>
/// <param name="StandardDeviation">Standard deviation of the channel.</param>
/// <param name="PercentileLow5">Low (5th) percentile value.</param>
/// <param name="PercentileHigh95">High (95th) percentile value.</param>
/// <param name="Decimals">Display precision applied by the formatted string properties.</param>
public sealed record ChannelStatistics(
    string Parameter,
    string StatisticType,
    int Count,
    int FlaggedDataCount,
    double Average,
    double Min,
    double Max,
    double StandardDeviation,
    double PercentileLow5,
    double PercentileHigh95,
    int Decimals)
{
    // Computed presentation forms — DataGrid PropertyPaths bind to these.
    // Each returns its value formatted with the row's Decimals precision and a "%" suffix.
    private string Format(double value) => value.ToString($"F{Decimals}", System.Globalization.CultureInfo.InvariantCulture) + "%";
    /// <summary>
    /// Example: Average 3.14159 with Decimals 2 gives "3.14%". The value is not scaled by 100, so
    /// it must already be a percentage. Invariant culture keeps the decimal point as "." on every
    /// locale.
    /// </summary>
    public string AverageFormatted => Format(Average);
    public string MinFormatted => Format(Min);
    public string MaxFormatted => Format(Max);
    public string StandardDeviationFormatted => Format(StandardDeviation);
    /// <summary>
    /// Negative Decimals makes the format string invalid, so reading any formatted property would
    /// throw when the grid binds.
    /// </summary>
    public string PercentileLow5Formatted => Format(PercentileLow5);
    public string PercentileHigh95Formatted => Format(PercentileHigh95);
}
