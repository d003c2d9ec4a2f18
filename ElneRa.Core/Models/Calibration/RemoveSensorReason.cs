/*
 * Reasons for removing a sensor; the display text differs from the name only for WornOut, shown as
 * "Worn out".
 */
namespace ElneRa.Core.Models.Calibration
{
    using System.ComponentModel;

    public enum RemoveSensorReason
    {
        [Description("Worn out")]
        WornOut,
        [Description("Broken")]
        Broken,
        [Description("Missing")]
        Missing,
        [Description("Other")]
        Other
    }
}
