/*
 * Payload-free Prism event signalling that a capture was cancelled.
 */
using Prism.Events;

namespace ElneRa.Core.Events
{
    public class CaptureCancelledEvent : PubSubEvent
    {
    }
}
