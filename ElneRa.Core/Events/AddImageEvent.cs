/*
 * Prism pub-sub event for adding an image, carrying the target ProjectGroup.
 */
using ElneRa.Core.Models;
using Prism.Events;

namespace ElneRa.Core.Events
{
    public class AddImageEvent : PubSubEvent<ProjectGroup> { }
}
