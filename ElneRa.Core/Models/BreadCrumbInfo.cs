/*
 * Carries the bolt, group, project or custom text that a breadcrumb trail displays.
 */
namespace ElneRa.Core.Models
{
    public class BreadCrumbInfo
    {
        public Bolt Bolt { get; set; }
        public ProjectGroup ProjectGroup { get; set; }
        public Project Project { get; set; }
        public string CustomBreadCrumb { get; set; }
    }
}
