/*
 * Prism event carrying a newly added ProjectGroup to its subscribers.
 */
using ElneRa.Core.Models;
using Prism.Events;

namespace ElneRa.Core.Events
{
    public class NewGroupAddedEvent : PubSubEvent<ProjectGroup>
    {
    }
}
