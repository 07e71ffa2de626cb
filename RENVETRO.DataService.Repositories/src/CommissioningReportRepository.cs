/*
 * Saves commissioning reports and reads them back per device through one injected DbAccess
 * context. Saving adds the entity and commits it at once. Reads use AsNoTracking, so the returned
 * objects are not tracked by the context. The device listing pages newest first and maps rows to
 * summaries, while the count gives the total needed to page through them.
 */
using Microsoft.EntityFrameworkCore;
using RENVETRO.DataAccess;
using RENVETRO.DataModels.DB;
using RENVETRO.Services.Interfaces.DataService;

namespace RENVETRO.DataService.Repositories;

/// <summary>
/// EF-backed repository for saved commissioning reports.
/// </summary>
public class CommissioningReportRepository : ICommissioningReportRepository
{
    /// <summary>
    /// Every method shares this one context, and EF Core contexts do not support concurrent
    /// operations, so each call should be awaited before the next starts.
    /// </summary>
    private readonly DbAccess _context;

    /// <summary>
    /// Initializes a new instance of the <see cref="CommissioningReportRepository"/> class.
    /// </summary>
    /// <param name="context">Database context.</param>
    public CommissioningReportRepository(DbAccess context)
    {
        _context = context;
    }

    /// <inheritdoc />
    public async Task<int> SaveReportAsync(CommissioningReport report, CancellationToken cancellationToken = default)
    {
        _context.Set<CommissioningReport>().Add(report);
        await _context.SaveChangesAsync(cancellationToken);
        // The Id is read after SaveChangesAsync, so a key assigned during the save is the one
        // returned.
        return report.Id;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<CommissioningReportSummary>> GetReportsByDeviceAsync(int deviceId, int page, int pageSize, CancellationToken cancellationToken = default)
    {
        // Page is 1-based: page 2 with pageSize 20 skips 20 rows and returns rows 21–40. The
        // Select loads only the summary columns.
        return await _context.Set<CommissioningReport>()
            .AsNoTracking()
            .Where(r => r.DeviceId == deviceId)
            .OrderByDescending(r => r.GeneratedAtUtc)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(r => new CommissioningReportSummary
            {
                Id = r.Id,
                DeviceId = r.DeviceId,
                ReportName = r.ReportName,
                MeterSerialNumber = r.MeterSerialNumber,
                MeterModel = r.MeterModel,
                EngineerName = r.EngineerName,
                MeterLocation = r.MeterLocation,
                EngineerContact = r.EngineerContact,
                GeneratedAtUtc = r.GeneratedAtUtc
            })
            .ToListAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<CommissioningReport?> GetReportByIdAsync(int reportId, CancellationToken cancellationToken = default)
    {
        // Returns null when no report has this Id.
        return await _context.Set<CommissioningReport>()
            .AsNoTracking()
            .FirstOrDefaultAsync(r => r.Id == reportId, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<int> GetReportCountByDeviceAsync(int deviceId, CancellationToken cancellationToken = default)
    {
        // Counts every report for the device, ignoring paging. For example, 45 reports at pageSize
        // 20 make three pages.
        return await _context.Set<CommissioningReport>()
            .CountAsync(r => r.DeviceId == deviceId, cancellationToken);
    }
}
