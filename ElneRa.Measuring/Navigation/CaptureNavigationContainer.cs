/*
 * Collects a measurement, its bolt, project, project group and a premeasure code into one mutable
 * payload that is passed when navigating.
 */
using ElneRa.Core.Events;
using ElneRa.Core.Models;

namespace ElneRa.Measuring.Navigation
{
    public class CaptureNavigationContainer : INavigationPayload
    {
        public Elongation Measurement { get; set; }

        public Bolt Bolt { get; set; }

        public Project Project { get; set; }

        public ProjectGroup ProjectGroup { get; set; }

        public string PreMeasureCode { get; set; }
    }
}
