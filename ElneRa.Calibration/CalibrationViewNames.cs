/*
 * String keys that navigation and pop-up calls can use to name the calibration views and the
 * scan-tag modal. Each value is the same text as its constant's name.
 */
namespace ElneRa.Calibration
{
    public static class CalibrationViewNames
    {
        public const string AddSensorView = "AddSensorView";
        public const string NewSensorView = "NewSensorView";
        public const string AddRodView = "AddRodView";
        public const string NewRodView = "NewRodView";
        public const string PreMeasurementGuideView = "PreMeasurementGuideView";
        public const string PostCalibrationView = "PostCalibrationView";
        public const string ProcessingCalibrationView = "ProcessingCalibrationView";
        public const string CalibrationScanTagView = "CalibrationScanTagView";
        public const string CalibrationCaptureView = "CalibrationCaptureView";
        /// <summary>
        /// SensorListViewModel passes this same text as a literal when it opens the scan-tag
        /// pop-up.
        /// </summary>
        public const string ScanTagModal = "ScanTagModal";
    }
}
