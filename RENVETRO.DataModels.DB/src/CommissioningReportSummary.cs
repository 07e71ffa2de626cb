namespace RENVETRO.DataModels.DB;

/// <summary>
/// The header of a saved commissioning report, as listed per device.
/// </summary>
public class CommissioningReportSummary
{
    public int Id { get; set; }

    public int DeviceId { get; set; }

    public string? ReportName { get; set; }

    public string? MeterSerialNumber { get; set; }

    public string? MeterModel { get; set; }

    public string? EngineerName { get; set; }

    public string? MeterLocation { get; set; }

    public string? EngineerContact { get; set; }

    public DateTime GeneratedAtUtc { get; set; }
}
