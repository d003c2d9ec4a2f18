/*
 * Serves the calibration overview screen. The constructor loads the current system calibration and
 * the most recently calibrated sensor. Its commands start zero-calibration verification by
 * publishing StartCalibrationEvent, save cloud data, and validate the system calibration under the
 * signed-in user's id. The sensor, validity and tolerance properties read from and write through
 * the settings service; their backing fields only serve change notification. A Reload
 * ActiveSensorEvent refreshes the last sensor.
 */
using ElneRa.Core;
using ElneRa.Core.Events;
using ElneRa.Core.Models;
using ElneRa.Core.Models.Calibration;
using ElneRa.Core.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Linq;

namespace ElneRa.Calibration.ViewModels
{
    class CalibrationViewModel : ElneRa.Core.Models.ViewModelBase
    {
        private readonly ICalibrationService _calibrationService;
        private readonly ISettingsService _settingsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISystemCalibrationService _systemCalibrationService;
        private readonly IAuthService _authService;

        private Sensor _LastCalibratedSensor;
        private SystemCalibration _systemCalibration;
        private DateTime _validThrough;
        private int _calibrationValidity;
        private double _CalibrationTolerance;


        public CalibrationViewModel(IApplicationCommands applicationCommands,
            ICalibrationService calibrationService,
            ISettingsService settingsService,
            IEventAggregator eventAggregator,
            ISystemCalibrationService systemCalibrationService,
            IAuthService authService)
            : base(applicationCommands)
        {

            _calibrationService = calibrationService;
            _settingsService = settingsService;
            _eventAggregator = eventAggregator;
            _systemCalibrationService = systemCalibrationService;
            _authService = authService;


            // Assigning through the property also sets ValidThrough.
            SystemCalibration = _systemCalibrationService.CurrentCalibration();

            // The sensor with the latest LastCalibration comes first; with no sensors, null is
            // stored.
            LastCalibratedSensor = _calibrationService.Sensors.OrderByDescending(x => x.LastCalibration).FirstOrDefault();
            _eventAggregator.GetEvent<ActiveSensorEvent>().Subscribe(RaiseSensorEvent);

        }
        public DelegateCommand VerifyZeroCalibration => new DelegateCommand(RaiseVerifyZeroCalibration);
        public DelegateCommand SyncDataToCloud => new DelegateCommand(RaiseSyncDataToCloud);
        public DelegateCommand VerifySystemCalibration => new DelegateCommand(RaiseSystemCalibration);

        /// <summary>
        /// The getter reads settings rather than the backing field, and the setter writes settings
        /// before notifying.
        /// </summary>
        public Sensor LastCalibratedSensor
        {
            get => _settingsService.LastCalibratedSensor;
            set
            {
                _settingsService.LastCalibratedSensor = value;
                SetProperty(ref _LastCalibratedSensor, value);  
            }
        }

        public SystemCalibration SystemCalibration
        {
            get => _systemCalibration;
            set
            {
                // ValidThrough is one year after CalibrationTime and is set before the calibration
                // itself is stored.
                ValidThrough = value.CalibrationTime.AddYears(1);

                SetProperty(ref _systemCalibration, value);
            }
        }

        public DateTime ValidThrough
        {
            get => _validThrough;
            set
            {

                SetProperty(ref _validThrough, value);
            }
        }

        public int CalibrationValidity
        {
            get => _settingsService.CalibrationValidity;
            set
            {
                _settingsService.CalibrationValidity = value;
                SetProperty(ref _calibrationValidity, value);
            }
        }

        public double CalibrationTolerance
        {
            get => _settingsService.CalibrationTolerance;
            set
            {
                _settingsService.CalibrationTolerance = value;
                SetProperty(ref _CalibrationTolerance, value);
            }
        }

        private void RaiseSyncDataToCloud()
        {
            _calibrationService.SaveCloudData();
        }

        private void RaiseSystemCalibration()
        {

            // The validated result replaces SystemCalibration, which recomputes ValidThrough.
            SystemCalibration = _systemCalibrationService.ValidateCalibration(_authService.Identity.UserId);
        }

        private void RaiseVerifyZeroCalibration()
        {
            // Starting the zero calibration is left to whoever handles StartCalibrationEvent.
            _eventAggregator.GetEvent<StartCalibrationEvent>().Publish();
        }


        /// <summary>
        /// Only Reload is acted on; every other event type is ignored.
        /// </summary>
        private void RaiseSensorEvent(ActiveSensorEventType eventType)
        {


            switch (eventType)
            {
                case ActiveSensorEventType.Reload:

                    LastCalibratedSensor = _calibrationService.Sensors.OrderByDescending(x => x.LastCalibration).FirstOrDefault();
                    break;


            }


        }
    }
}
