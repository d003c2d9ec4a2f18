/*
 * Prism event carrying the ProjectGroup that GroupItem publishes from its DataContext when
 * selected.
 */
using ElneRa.Core.Models;
using Prism.Events;

namespace ElneRa.Core.Events
{
    public class GroupItemSelectedEvent : PubSubEvent<ProjectGroup>
    {
    }
}
