/*
 * Prism event carrying the selected Project, as published by ProjectItem.
 */
using ElneRa.Core.Models;
using Prism.Events;

namespace ElneRa.Core.Events
{
    public class ProjectSelectedEvent : PubSubEvent<Project>
    {
    }
}
