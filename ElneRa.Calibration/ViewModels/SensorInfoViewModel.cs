/*
 * Exposes the sensor that the calibration service reports as last calibrated, captured once at
 * construction, and how long that calibration stays valid.
 */
using ElneRa.Core;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using System;
using ElneRa.Core.Models.Calibration;

namespace ElneRa.Calibration.ViewModels
{
    class SensorInfoViewModel : ViewModelBase
    {
        private readonly ICalibrationService _sensorService;

        public Sensor LastCalibratedSensor { get; private set; }

        public SensorInfoViewModel(
            IApplicationCommands applicationCommands, ICalibrationService sensorService)
            : base(applicationCommands)
        {
            _sensorService = sensorService;
            LastCalibratedSensor = _sensorService.LastCalibratedSensor;
        }
        
        /// <summary>
        /// Validity runs 31 days from LastCalibration. For example, a sensor calibrated 10 days ago
        /// gives about 21 days left, and the value turns negative once the period has passed.
        /// </summary>
        public TimeSpan SensorDaysLeftValid => LastCalibratedSensor.LastCalibration.AddDays(31) - DateTime.Now;
    }
}
