namespace RENVETRO.DataModels.DB;

/// <summary>
/// One commissioning report as shown by the View Report dialog: its header.
/// </summary>
public class CommissioningReportDetail : CommissioningReportSummary
{
}
