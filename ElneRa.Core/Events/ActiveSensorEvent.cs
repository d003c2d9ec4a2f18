/*
 * A Prism event carrying an ActiveSensorEventType that names a sensor state change.
 */
namespace ElneRa.Core.Events
{

    using Prism.Events;
    public class ActiveSensorEvent : PubSubEvent<ActiveSensorEventType>
    {
    }

    public enum ActiveSensorEventType
    {
        NoneSelected,
        Selected,
        StartMeasuring,
        DoneMeasuring,
        /// <summary>
        /// The numbers jump here: DoneCalibration becomes 21, and ValidateBoltSize restarts the
        /// count at 4.
        /// </summary>
        StartCalibration = 20,
        DoneCalibration,
        ValidateBoltSize = 4,
        IgnoreBoltSizeValidation,
        Reset = 10

    }
}
