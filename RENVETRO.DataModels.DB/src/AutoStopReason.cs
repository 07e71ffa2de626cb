namespace RENVETRO.DataModels.DB;

/// <summary>
/// What ends a recording session: the user, a time span, or a number of records.
/// </summary>
public enum AutoStopReason
{
    Manual,
    Duration,
    RecordLimit
}
