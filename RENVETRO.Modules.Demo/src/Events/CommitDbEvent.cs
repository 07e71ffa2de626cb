/*
 * Declares a Prism pub-sub event with an empty, data-free payload type.
 */
using Prism.Events;

namespace RENVETRO.Modules.Demo.Events;
public class CommitDbEvent : PubSubEvent<CommitDbEventArgs>
{
}
public class CommitDbEventArgs
{
}
