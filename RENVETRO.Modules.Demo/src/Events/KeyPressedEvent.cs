/*
 * Declares a Prism event that carries the WPF KeyEventArgs as its payload.
 */
using Prism.Events;
using System.Windows.Input;

namespace RENVETRO.Modules.Demo.Events;
public class KeyPressedEvent : PubSubEvent<KeyEventArgs>
{
}
