/*
 * Navigation payload that passes a project, an edit permission flag and the name of the view to
 * return to; ImportGroup and IsReturn stay null and false unless set after construction.
 */
using ElneRa.Core.Models;
using ElneRa.Core.Models.SM2;

namespace ElneRa.Core.Models
{
    public class ProjectViewNavigationContainer : INavigationPayload
    {
        public ProjectViewNavigationContainer(Project selectedProject, bool canEdit, string returnView)
        {
            ReturnView = returnView;
            Project = selectedProject;
            CanEdit = canEdit;
            
        }
        public Group ImportGroup { get; set; }
        public string ReturnView { get; set; }
        public Project Project { get; set; }
        public bool CanEdit { get; set; }
        public bool IsReturn { get; set; }
    }
}
