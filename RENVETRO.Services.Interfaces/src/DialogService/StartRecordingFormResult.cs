/*
 * Values returned by the start-recording form, with a required AutoStopReason mode alongside an
 * optional Duration and RecordLimit.
 */
using RENVETRO.DataModels.DB;

namespace RENVETRO.Services.Interfaces.DialogService;

public sealed class StartRecordingFormResult
{
    public required string LogName { get; init; }
    public required string DatasetName { get; init; }
    public required int PollingIntervalMs { get; init; }
    public required AutoStopReason AutoStopMode { get; init; }
    public TimeSpan? Duration { get; init; }
    public int? RecordLimit { get; init; }
}
