/*
 * A Prism event with no payload, published and subscribed through the event aggregator.
 */
namespace ElneRa.Core.Events
{

    using Prism.Events;
    public class AbortCalibrationEvent : PubSubEvent
    {
    }
}
