/*
 * Prism event carrying a tag string to be highlighted.
 */
using Prism.Events;

namespace ElneRa.Core.Events
{
    public class TagForHighlightReceivedEvent : PubSubEvent<string>
    {
    }
}
