/*
 * Prism event whose payload holds navigation parameters in a SimpleContextEventArgs.
 */
namespace RENVETRO.Modules.Demo.Events.Navigation;

public sealed class CloseAllRegionsEvent : PubSubEvent<SimpleContextEventArgs>
{
}
