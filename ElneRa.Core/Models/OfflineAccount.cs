/*
 * Plain pair of Name and Login strings with no validation or defaults.
 */
namespace ElneRa.Core.Models
{
    public class OfflineAccount
    {
        public string Name { get; set; }
        public string Login { get; set; }
    }
}
