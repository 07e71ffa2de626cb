/*
 * Declares a Prism event whose payload carries an id, an optional date range and a silent flag.
 */
using Prism.Events;

namespace RENVETRO.Modules.Demo.Events;
public class FetchDatalogFromDeviceStartedEvent : PubSubEvent<FetchDatalogFromDeviceStartedEventArgs>
{
}
public class FetchDatalogFromDeviceStartedEventArgs(int id, DateTime? startDate, DateTime? endDate, bool isSilent = false)
{
    internal int Id { get; } = id;
    public DateTime? StartDate { get; } = startDate;
    public DateTime? EndDate { get; } = endDate;
    internal bool IsSilent { get; } = isSilent;

    /// <summary>
    /// Leaves both dates null, so no date range is given.
    /// </summary>
    public FetchDatalogFromDeviceStartedEventArgs(int id, bool isSilent = false) : this(id, null, null, isSilent)
    {
    }
}
