/*
 * Persists commissioning reports and reads them back by report id, as a per-device page, or as a
 * per-device count.
 */
using RENVETRO.DataModels.DB;

namespace RENVETRO.Services.Interfaces.DataService;

public interface ICommissioningReportRepository
{
    Task<int> SaveReportAsync(CommissioningReport report, CancellationToken cancellationToken = default);

    /// <summary>
    /// Page and pageSize are passed through as given; no paging rule is fixed here.
    /// </summary>
    Task<IReadOnlyList<CommissioningReportSummary>> GetReportsByDeviceAsync(
        int deviceId, int page, int pageSize, CancellationToken cancellationToken = default);

    Task<CommissioningReport?> GetReportByIdAsync(int reportId, CancellationToken cancellationToken = default);

    Task<int> GetReportCountByDeviceAsync(int deviceId, CancellationToken cancellationToken = default);
}
