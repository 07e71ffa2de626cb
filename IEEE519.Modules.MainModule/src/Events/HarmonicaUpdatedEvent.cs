using Prism.Events;

namespace IEEE519.Modules.MainModule.Events
{
	/// <summary>
	/// Signals that a harmonic value's text was edited; the payload is the event itself.
	/// </summary>
	public class HarmonicaUpdatedEvent : PubSubEvent<HarmonicaUpdatedEvent>
	{
	}
}
