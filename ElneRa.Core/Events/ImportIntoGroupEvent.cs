/*
 * Prism event carrying the ProjectGroup targeted by an import.
 */
using ElneRa.Core.Models;
using Prism.Events;

namespace ElneRa.Core.Events
{
    public class ImportIntoGroupEvent : PubSubEvent<ProjectGroup> { }
}
