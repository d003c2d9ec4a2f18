/*
 * A Prism event carrying a TagSerial, which pairs a serial number string with a tag string.
 */
namespace ElneRa.Core.Events
{
    using Prism.Events;

    public class TagSerialNumberReceivedEvent : PubSubEvent<TagSerial>
    {
    }

    public class TagSerial
    {
        public string SerialNumber { get; set; }
        public string Tag { get; set; }
    }
}
