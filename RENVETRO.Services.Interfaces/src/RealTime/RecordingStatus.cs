using RENVETRO.DataModels.DB;

namespace RENVETRO.Services.Interfaces.RealTime;

/// <summary>
/// I represent the current observable state of the recording lifecycle.
/// </summary>
public sealed record RecordingStatus
{
    /// <summary>The current recording state.</summary>
    public RecordingState State { get; init; }

    /// <summary>The specification of the running session, if any.</summary>
    public RecordingSpec? Spec { get; init; }

    /// <summary>The device being recorded.</summary>
    public int DeviceId { get; init; }

    /// <summary>When the recording started, in UTC.</summary>
    public DateTime? StartedAtUtc { get; init; }

    /// <summary>The number of polls performed so far.</summary>
    public int PollCount { get; init; }

    /// <summary>The current connection status of the recording.</summary>
    public RecordingConnectionStatus ConnectionStatus { get; init; }

    /// <summary>The identifier of the saved session, if any.</summary>
    public long? SavedSessionId { get; init; }

    /// <summary>Controls recording indicator in the UI.</summary>
    public bool IsRecording => State == RecordingState.Recording;

    /// <summary>Default zero value.</summary>
    public static readonly RecordingStatus Idle = new() { State = RecordingState.Idle };
}

/// <summary>
/// I carry everything the polling loop needs to run.
///
/// Required members:
/// - LogName: the destination log folder. Required because every recording
/// session must write records to a specific log. The user always provides this.
///
/// - DatasetName: the template dataset defining which parameters to poll.
/// Required because without a dataset there is nothing to poll. A log determines
/// data storage, a dataset determines what data is read. Both are mandatory
/// because we refuse to infer either on the user's behalf.
///
/// - PollingIntervalMs: the polling interval in milliseconds.
///
/// - AutoStop: the condition that ends the recording session.
///
/// - ModelName: required because polling needs a ModbusQuery built for a
/// specific device model to know which registers to read.
/// </summary>
public sealed record RecordingSpec
{
    /// <summary>The destination LogName.</summary>
    public required  string LogName { get; init; }

    /// <summary>The name of our dataset that defines our recording parameters..</summary>
    public required  string DatasetName { get; init; }

    /// <summary>The polling rate in ms.</summary>
    public required int PollingIntervalMs { get; init; }

    /// <summary>Our indicator of when to stop recording.</summary>
    public required RecordingAutoStop AutoStop { get; init; }

    /// <summary>Describes the connection to establish with.</summary>
    public required ModbusWrapper.Abstractions.ConnectionDescriptor Descriptor { get; init; }

    /// <summary>
    /// The device model name used to build the query of registers to poll.
    /// </summary>
    public required string ModelName { get; init; }
}

/// <summary>
/// I carry the auto-stop condition for a recording session.
/// </summary>
public sealed record RecordingAutoStop
{
    /// <summary>Indicates how the recording will stop.</summary>
    public AutoStopReason Mode { get; init; }

    /// <summary>Indicates the duration.</summary>
    public TimeSpan? Duration { get; init; }

    /// <summary>Provides the record limit threshold.</summary>
    public int? RecordLimit { get; init; }

    /// <summary>
    /// Creates our duration-based AutoStop.
    /// </summary>
    public static RecordingAutoStop AfterDuration(TimeSpan duration) =>
        new()
        {
            Mode = AutoStopReason.Duration,
            Duration = duration
        };

    /// <summary>
    /// Creates our record count-based stop.
    /// </summary>
    public static RecordingAutoStop AfterRecords(int recordLimit) =>
        new()
        {
            Mode = AutoStopReason.RecordLimit,
            RecordLimit = recordLimit
        };

    /// <summary>
    /// Creates our  manual stop based stop.
    /// </summary>
    public static readonly RecordingAutoStop Manual = new()
    {
        Mode = AutoStopReason.Manual
    };
}
