/*
 * Holds one breadcrumb segment's text and whether it is the final segment.
 */
namespace ElneRa.ViewModels
{
    public class BreadCrumb
    {
        public BreadCrumb(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
        public bool IsLast { get; set; }
    }
}
