/*
 * Payload-free Prism event raised to signal that a bolt count changed.
 */
using Prism.Events;

namespace ElneRa.Core.Events
{
	public class BoltCountChangedEvent : PubSubEvent { }
}
