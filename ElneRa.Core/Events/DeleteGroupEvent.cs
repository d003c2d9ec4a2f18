/*
 * Prism event carrying the ProjectGroup to be deleted.
 */
using ElneRa.Core.Models;
using Prism.Events;

namespace ElneRa.Core.Events
{
    public class DeleteGroupEvent : PubSubEvent<ProjectGroup> { }
}
