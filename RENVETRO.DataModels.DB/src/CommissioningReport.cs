/*
 * A stored record of one commissioning report, linked to a device through DeviceId, holding the
 * meter and engineer details as text and the generation time.
 */
namespace RENVETRO.DataModels.DB;

/// <summary>
/// A saved commissioning report of a device.
/// </summary>
public class CommissioningReport : DbBaseModel
{
    public int DeviceId { get; set; }

    public string? ReportName { get; set; }

    public string? MeterSerialNumber { get; set; }

    public string? MeterModel { get; set; }

    public string? EngineerName { get; set; }

    public string? MeterLocation { get; set; }

    public string? EngineerContact { get; set; }

    public DateTime GeneratedAtUtc { get; set; }
}
