using ElneRa.Core.Models;
using Prism.Events;

namespace ElneRa.Projects.Events
{
    /// <summary>
    /// Published by ProjectView when a group is opened to take a new sub group.
    /// </summary>
    public class ProjectMainGroupSelectedEvent : PubSubEvent<ProjectGroup> { }

    /// <summary>
    /// Published by ProjectView when an opened group is closed again.
    /// </summary>
    public class ProjectMainGroupDeSelectedEvent : PubSubEvent<ProjectGroup> { }
}
