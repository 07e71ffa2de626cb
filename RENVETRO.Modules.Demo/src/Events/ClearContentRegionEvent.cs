/*
 * Declares a Prism aggregator event whose payload class carries no data.
 */
using Prism.Events;

namespace RENVETRO.Modules.Demo.Events;
public class ClearContentRegionEvent : PubSubEvent<ClearContentRegionEventArgs>
{
}
public class ClearContentRegionEventArgs
{
}
