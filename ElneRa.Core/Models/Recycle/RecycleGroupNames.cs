/*
 * Recycle group names; note that Sensors displays as "Sensor".
 */
namespace ElneRa.Core.Models.Recycle
{
    using System.ComponentModel;

    public enum RecycleGroupNames
    {
        [Description("Sensor")]
        Sensors,
        [Description("Rods")]
        Rods
    }
}
