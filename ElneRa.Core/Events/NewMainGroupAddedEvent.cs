/*
 * Prism event carrying a newly added main ProjectGroup to subscribers.
 */
using ElneRa.Core.Models;
using Prism.Events;

namespace ElneRa.Core.Events
{
    public class NewMainGroupAddedEvent : PubSubEvent<ProjectGroup>
    {

    }
}
