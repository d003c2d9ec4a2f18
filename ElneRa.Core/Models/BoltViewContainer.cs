using System.Collections.Generic;

namespace ElneRa.Core.Models
{
    /// <summary>
    /// Payload for the bolts view: the group whose bolts are edited, and bolts from an SM2 import.
    /// </summary>
    public class BoltViewContainer : INavigationPayload
    {
        public ProjectGroup ProjectGroup { get; set; }
        public bool AddMultiple { get; set; }
        public bool ReturnIsPopUp { get; set; }
        public bool EditBolt { get; set; }
        public IEnumerable<Bolt> SM2ImportBolts { get; set; }
    }
}
