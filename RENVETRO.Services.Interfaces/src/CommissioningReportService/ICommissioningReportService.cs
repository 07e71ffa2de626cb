/*
 * Commissioning report contract: generate a report from a live connection, then list, count,
 * inspect, fetch CSV bytes for, or export stored reports by device or report id.
 */
using ModbusWrapper.Abstractions;
using RENVETRO.DataModels.DB;

namespace RENVETRO.Services.Interfaces.CommissioningReportService;

public interface ICommissioningReportService
{
    Task<CommissioningReportResult> GenerateReportAsync(
        int deviceId, ConnectionDescriptor descriptor, string modelName,
        CommissioningReportRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Paged listing; pair with GetReportCountForDeviceAsync to know how many pages exist.
    /// </summary>
    Task<IReadOnlyList<CommissioningReportSummary>> GetReportsForDeviceAsync(
        int deviceId, int page, int pageSize, CancellationToken cancellationToken = default);

    Task<int> GetReportCountForDeviceAsync(int deviceId, CancellationToken cancellationToken = default);

    Task<CommissioningReportDetail> GetReportDetailAsync(int reportId, CancellationToken cancellationToken = default);

    Task<byte[]> GetCsvContentAsync(int reportId, CancellationToken cancellationToken = default);

    Task<bool> ExportReportAsync(int reportId, CancellationToken cancellationToken = default);
}
