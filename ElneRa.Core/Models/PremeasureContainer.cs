namespace ElneRa.Core.Models
{
    /// <summary>
    /// Payload between pre-measuring and the capture screen: the loose bolt being measured.
    /// </summary>
    public class PremeasureContainer : INavigationPayload
    {
        public Bolt Bolt { get; set; }
    }
}
