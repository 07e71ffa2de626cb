/*
 * Input for the start-recording dialog, where both name lists default to empty and the polling
 * interval defaults to 1000 ms.
 */
namespace RENVETRO.Services.Interfaces.DialogService;

public sealed class StartRecordingDialogRequest
{
    public int DeviceId { get; init; }
    public string? DefaultDatasetName { get; init; }
    public IReadOnlyList<string> AvailableDatasets { get; init; } = new List<string>();
    public int DefaultPollingIntervalMs { get; init; } = 1000;

    public IReadOnlyList<string> ExistingLogNames { get; init; } = new List<string>();
}
