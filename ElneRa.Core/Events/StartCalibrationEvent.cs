/*
 * A Prism event with no payload, published through the event aggregator.
 */
namespace ElneRa.Core.Events
{
    using Prism.Events;

    public class StartCalibrationEvent : PubSubEvent
    {
    }
}
