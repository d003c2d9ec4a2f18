/*
 * Payload marked INavigationPayload that carries one Sensor and one Rod together.
 */
namespace ElneRa.Core.Models.Calibration
{
    public class PostCalibrationContainer : INavigationPayload
    {
        public Sensor Sensor { get; set; }

        public Rod Rod { get; set; }
    }
}
