/*
 * Prism event carrying the BreadCrumbInfo to show in the breadcrumb.
 */
using ElneRa.Core.Models;
using Prism.Events;

namespace ElneRa.Core.Events
{
    public class ShowBreadcrumbEvent : PubSubEvent<BreadCrumbInfo>
    {
    }
}
