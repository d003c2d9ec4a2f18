/*
 * Prism event carrying a received tag as a string.
 */
using Prism.Events;

namespace ElneRa.Core.Events
{
    public class TagReceivedEvent : PubSubEvent<string>
    {
    }
}
