/*
 * Property bags handed between calibration views during navigation: one carries a rod and the
 * other a sensor, each with flags for how the receiving view should behave. The edit and scan
 * flags start as false unless the sender sets them.
 */
using ElneRa.Core.Models;
using ElneRa.Core.Models.Calibration;

namespace ElneRa.Calibration.Navigation
{
    public class RodViewContainer : INavigationPayload
    {
        public bool AddMultiple { get; set; }
        public bool ReturnIsPopUp { get; set; }
        public Rod Rod { get; set; }
        public bool EditSensor { get; set; } = false;

        public RodViewContainer()
        {
        }
    }

    public class SensorViewContainer : INavigationPayload
    {
        public bool ReturnIsPopUp { get; set; }
        public Sensor Sensor { get; set; }

        public bool EditSensor { get; set; } = false;

        public bool ScanForMeasure { get; set; } = false;
        public bool ScanAndHighLight { get; set; } = false;
        public string LastCapturedBolt { get; set; }
    }
}
