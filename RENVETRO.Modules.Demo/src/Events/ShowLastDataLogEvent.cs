/*
 * Declares a Prism event carrying an id and a silent flag that defaults to false.
 */
using Prism.Events;

namespace RENVETRO.Modules.Demo.Events;
public class ShowLastDataLogEvent : PubSubEvent<ShowLastDataLogEventArgs>
{
}
public class ShowLastDataLogEventArgs(int id, bool isSilent = false)
{
    internal int Id { get; } = id;
    internal bool IsSilent { get; } = isSilent;
}
