/*
 * Navigation payload carrying the project, group and code for a measurement.
 */
namespace ElneRa.Core.Models
{
    public class MeasuringNavigationContainer : INavigationPayload
    {
        public ProjectGroup ProjectGroup { get; set; }
        public Project Project { get; set; }
        public string CodeForMeasurement { get; set; }
    }
}
