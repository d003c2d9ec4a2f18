/*
 * Prism event carrying a CaptureResult whose two flags both default to false.
 */
using Prism.Events;

namespace ElneRa.Core.Events
{
    public class CaptureDoneEvent : PubSubEvent<CaptureResult>
    {
    }
    public class CaptureResult
    {
        public bool CaptureBelowMinimum { get; set; } = false;
        public bool CaptureAboveMax { get; set; } = false;
    }
}
