/*
 * Payload types that implement INavigationPayload and carry data into calibration views. One holds
 * titles, a measurement code, approximate and reference lengths, and a measuring result. The other
 * carries a single Rod.
 */
using ElneRa.Core.Events;
using ElneRa.Core.Models;
using ElneRa.Core.Models.Calibration;
using Prism.Mvvm;

namespace ElneRa.Calibration.Navigation
{
    public class CalibrationMeasuringNavigationContainer : INavigationPayload
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string CodeForMeasurement { get; set; }
        public double ApxLength { get; set; }
        public double ReferenceLength {get;set;}
        public MeasuringResult Measurement { get; set; }
    }

    public class NewRodViewContainer : INavigationPayload
    {
        public Rod Rod { get; set; }
    }
}
