/*
 * Navigation payload that pairs a project with an array of image URL strings.
 */
namespace ElneRa.Core.Models
{
    public class DocumentationViewContainer : INavigationPayload
    {
        public string[] ImageUrls { get; set; }
        public Project SourceProject { get; set; }
    }
}
