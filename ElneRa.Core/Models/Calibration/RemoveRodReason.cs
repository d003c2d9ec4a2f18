/*
 * Reasons for removing a rod, each with display text that EnumDescriptionConverter can show.
 */
namespace ElneRa.Core.Models.Calibration
{
    using System.ComponentModel;

    public enum RemoveRodReason
    {
        [Description("Broken")]
        Broken,
        [Description("Missing")]
        Missing,
        [Description("Other")]
        Other
    }


}
