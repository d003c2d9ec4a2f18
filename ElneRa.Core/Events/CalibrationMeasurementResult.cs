namespace ElneRa.Core.Events
{
    /// <summary>
    /// A separate event type with the same payload, so these results never reach
    /// MesuringResultEvent subscribers.
    /// </summary>
    public class CalibrationMeasurementResult : MesuringResultEvent
    {
    }
}
