/*
 * Payload-free Prism event for hiding the breadcrumb.
 */
using Prism.Events;

namespace ElneRa.Core.Events
{
    public class HideBreadcrumbEvent : PubSubEvent
    {
    }
}
