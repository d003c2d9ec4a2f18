namespace ElneRa.Core.Events
{
    /// <summary>
    /// A separate event type with the same payload, so these results never reach
    /// MeasuringResultEvent subscribers.
    /// </summary>
    public class CalibrationMeasurementResultEvent : MeasuringResultEvent
    {
    }
}
