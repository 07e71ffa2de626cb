using System;

namespace RENVETRO.Services.Interfaces.Modbus.Streaming;

/// <summary>
/// Progress event payload for a streaming operation.
/// </summary>
/// <param name="RecordsSent">Number of records sent so far.</param>
/// <param name="RecordsTotal">Total records the operation expects.</param>
/// <param name="Phase">Streaming phase currently executing.</param>
/// <param name="StartedAtUtc">UTC time at which the operation began.</param>
public readonly record struct StreamingProgress(
    int RecordsSent,
    int RecordsTotal,
    StreamingPhase Phase,
    DateTimeOffset StartedAtUtc);
