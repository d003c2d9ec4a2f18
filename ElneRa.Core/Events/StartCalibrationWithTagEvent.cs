/*
 * A Prism event whose only payload is a tag string.
 */
namespace ElneRa.Core.Events
{
    using Prism.Events;

    public class StartCalibrationWithTagEvent : PubSubEvent<string>
    {
    }
}
