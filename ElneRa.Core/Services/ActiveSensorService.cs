/*
 * Tracks which calibrated sensor is in use, stores it in a hidden JSON file next to the
 * executable, and checks it against the bolt size chosen for measuring. Initialize must run first:
 * it loads the calibration service's sensor list, then LoadSensor sets filePath, which every later
 * SaveActiveSensor call writes to. Choosing a sensor checks that its tag exists and that its
 * calibration is within the validity window, saves it, sends its zero to the serial device and
 * publishes ActiveSensorEvent. A separate calibration sensor receives zero values from
 * NewZeroEvent, and ResetTimer turns it into the active sensor when none is set.
 */
using ElneRa.Core.Events;
using ElneRa.Core.Hardware.Max2;
using ElneRa.Core.Models;
using ElneRa.Core.Models.Calibration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace ElneRa.Core.Services
{

    public class ActiveSensorService : BindableBase, IActiveSensorService
    {
        public readonly ICalibrationService _calibrationService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISettingsService _settingsService;
        private readonly IMax2Serial _max2Serial;

        /// <summary>
        /// Joined to the execution directory in LoadSensor to form filePath.
        /// </summary>
        const string settingsFileName = "ActiveSensor.json";
        private readonly ILogger<ActiveSensorService> _logger;
        /// <summary>
        /// Null means no sensor is chosen; SaveActiveSensor serializes whatever this holds, so a
        /// null here is written to the file as JSON null.
        /// </summary>
        private CurrentSensor _activeSensor;
        /// <summary>
        /// Set by SetCalibrationSensor, updated by NewZeroEvent through HandleNewZero, and moved
        /// into ActiveSensor by ResetTimer.
        /// </summary>
        private Sensor _calibrationSensor;
        /// <summary>
        /// Holds the result of the last ValidateSensorSize call that got past the NotSelected
        /// check.
        /// </summary>
        private bool _validBoltSelected = false;
        /// <summary>
        /// While this is NotSelected, ValidateSensorSize returns true without touching
        /// ValidBoltSelected.
        /// </summary>
        private BoltSizes _measuringBoltSelected = BoltSizes.NotSelected;

        public CurrentSensor ActiveSensor
        {
            get => _activeSensor;
            
            set
            {
                // Prism's SetProperty raises PropertyChanged only when the new value differs from
                // the stored one.
                SetProperty(ref _activeSensor, value);
            }
        }
        public Sensor CalibrationSensor
        {
            get => _calibrationSensor;

            set
            {
                SetProperty(ref _calibrationSensor, value);
            }

        }
        public bool ValidBoltSelected { 
            get => _validBoltSelected; 

            set => SetProperty(ref _validBoltSelected, value);
        }

        public BoltSizes MeasuringBoltSelected { 
            get => _measuringBoltSelected;

            set => SetProperty(ref _measuringBoltSelected, value);
        }

        public ActiveSensorService(ICalibrationService calibrationService, IEventAggregator eventAggregator, ISettingsService settingsService, IMax2Serial max2Serial, ILogger<ActiveSensorService> logger)
        {
            _calibrationService = calibrationService;
            _eventAggregator = eventAggregator;
            _settingsService = settingsService;
            _max2Serial = max2Serial;
            _logger = logger;

            // Subscribing here means zero values published at any time after construction land on
            // whatever CalibrationSensor holds then.
            _eventAggregator.GetEvent<NewZeroEvent>().Subscribe(HandleNewZero);
        }

        /// <summary>
        /// The value is written onto the CalibrationSensor object itself, so a calibration sensor
        /// must already be chosen when NewZeroEvent is published.
        /// </summary>
        private void HandleNewZero(double? value)
        {
            CalibrationSensor.ZeroValueFromCalibration = value;
        }

        /// <summary>
        /// The calibration service must load first so that Sensors is filled before LoadSensor
        /// looks up the stored tag.
        /// </summary>
        public void Initialize()
        {
            _calibrationService.Initialize();
            LoadSensor();
        }

        /// <summary>
        /// Empty until LoadSensor runs; SaveActiveSensor writes to this path, so Initialize has to
        /// come before any call that saves.
        /// </summary>
        private string filePath = "";
        private void LoadSensor()
        {
            filePath = Utilities.GetExecutionDirectory +@$"\{settingsFileName}";
            FileInfo info = new FileInfo(filePath);
            if (info.Exists)
            {
                try
                {
                    var fileData = File.ReadAllText(filePath);
                    var activeSensor = JsonConvert.DeserializeObject<CurrentSensor>(fileData);

                    // A stored sensor is restored only if its tag is still in the calibration
                    // list; a file holding JSON null deserializes to null and leaves ActiveSensor
                    // unset.
                    if (activeSensor != null && _calibrationService.Sensors.Any(x => x.Tag == activeSensor.Tag))
                    {
                        // Example: with CalibrationValidity 30 and LastCalibration 40 days ago,
                        // expires is 10 days in the past, so the message is shown and ActiveSensor
                        // stays null. The comparison uses UtcNow, so LastCalibration is read as
                        // UTC.
                        var expires = activeSensor.LastCalibration.AddDays(_settingsService.CalibrationValidity);
                        if (expires < DateTime.UtcNow)
                        {
                            MessageBox.Show("Active sensor is out of calibration");
                        }
                        else
                        {
                            ActiveSensor = activeSensor;
                            // A restored sensor publishes Selected and does not send its zero to
                            // the serial device, unlike SetActiveSensor.
                            _eventAggregator.GetEvent<ActiveSensorEvent>().Publish(ActiveSensorEventType.Selected);
                        }
                        
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "LoadSensor");
                    MessageBox.Show("There is an error in the Recycle.json file, so we could not parse it");
                    // After logging and showing the message, the exception is rethrown, so it
                    // propagates out of Initialize.
                    throw;
                }
            }
            else
            {
                // When no file exists, the current ActiveSensor (null at this point) is written so
                // that the file exists from then on.
                SaveActiveSensor();
            }
        }

        /// <summary>
        /// Returns NotFound for an unknown tag, CalibrationTooOld when the same expiry rule as
        /// LoadSensor fails, and Set otherwise; only the Set path changes state.
        /// </summary>
        public ActiveSensorResponse SetActiveSensor(string tag) {
            
            var sensor = _calibrationService.Sensors.FirstOrDefault(x => x.Tag == tag);
            if (sensor == null)
            {
                return ActiveSensorResponse.NotFound;
            }
            
            var expires = sensor.LastCalibration.AddDays(_settingsService.CalibrationValidity);
            if (expires < DateTime.UtcNow)
            {
                return ActiveSensorResponse.CalibrationTooOld;
            }

            // The file is saved before the zero is sent and the event published, so listeners
            // reacting to the event see the sensor already stored.
            ActiveSensor = new CurrentSensor(sensor);
            SaveActiveSensor();
            _max2Serial.SetZeroFromCalibration(sensor.ZeroValueFromCalibration);

            // ValidateBoltSize lets listeners recheck the chosen bolt against the new sensor's
            // size.
            _eventAggregator.GetEvent<ActiveSensorEvent>().Publish(ActiveSensorEventType.ValidateBoltSize);
            return ActiveSensorResponse.Set;
        }

        /// <summary>
        /// Clears the bolt choice along with the sensor, and saves JSON null, which LoadSensor
        /// later skips.
        /// </summary>
        public void RemoveActiveSensor()
        {
            ActiveSensor = null;
            MeasuringBoltSelected = BoltSizes.NotSelected;
            _eventAggregator.GetEvent<ActiveSensorEvent>().Publish(ActiveSensorEventType.ValidateBoltSize);

            SaveActiveSensor();
        }

        /// <summary>
        /// If there is no active sensor, CalibrationSensor is wrapped into a new CurrentSensor and
        /// cleared, so one of the two must be set before this call.
        /// </summary>
        public void ResetTimer()
        {
            if (ActiveSensor == null)
            {
                ActiveSensor = new CurrentSensor(CalibrationSensor);
                CalibrationSensor = null;
            }

            ActiveSensor.StartTime = DateTime.UtcNow;
            SaveActiveSensor();
        }

        /// <summary>
        /// The hidden attribute is cleared before writing because File.WriteAllText throws
        /// UnauthorizedAccessException on a hidden file, then set again afterwards.
        /// </summary>
        private void SaveActiveSensor()
        {


            string json = JsonConvert.SerializeObject(ActiveSensor, Formatting.Indented);

            if (File.Exists(filePath))
            {
                File.SetAttributes(filePath, FileAttributes.Normal);
            }
            File.WriteAllText(filePath, json);

            File.SetAttributes(filePath, FileAttributes.Hidden);
        }

        /// <summary>
        /// Increments the count on the calibration service's sensor whose tag matches the active
        /// one; SaveAll then writes both repositories and publishes UpdateSettingsEvent. Requires
        /// an active sensor.
        /// </summary>
        public void MeasurementCaptured()
        {
            var sensor = _calibrationService.Sensors.FirstOrDefault(x => x.Tag == ActiveSensor.Tag);
            sensor.NumberOfMeasurements++;
            _calibrationService.SaveAll();
        }

        /// <summary>
        /// Stores the choice first so the parameterless overload, and later CorrectSensorSize, see
        /// it.
        /// </summary>
        public bool ValidateSensorSize(BoltSizes boltSizes)
        {
            MeasuringBoltSelected = boltSizes;

            return ValidateSensorSize();
        }

        /// <summary>
        /// Example: M20 with a ThreeEighths sensor gives true and M20 with OneHalf gives false;
        /// with no active sensor the result is false. A bolt size missing from the switch leaves
        /// ValidBoltSelected at its previous value.
        /// </summary>
        public bool ValidateSensorSize()
        {

            if (MeasuringBoltSelected == BoltSizes.NotSelected)
            {
                return true;
            }

            if (ActiveSensor == null)
            {
                ValidBoltSelected = false;
            }
            else
            {
                // Groups: M12–M14 take OneEighth, M16–M20 ThreeEighths, M22–M48 OneHalf, M52–M100
                // ThreeFourths; this must match CorrectSensorSize.
                switch (MeasuringBoltSelected)
                {
                    case BoltSizes.NotSelected:
                        ValidBoltSelected = false;
                        break;
                    case BoltSizes.M12:
                    case BoltSizes.M14:
                        ValidBoltSelected = ActiveSensor.Size == SensorSize.OneEighth;
                        break;
                    case BoltSizes.M16:
                    case BoltSizes.M20:
                    case BoltSizes.M18:
                        ValidBoltSelected = ActiveSensor.Size == SensorSize.ThreeEighths;
                        break;
                    case BoltSizes.M24:
                    case BoltSizes.M30:
                    case BoltSizes.M36:
                    case BoltSizes.M42:
                    case BoltSizes.M48:
                    case BoltSizes.M22:
                    case BoltSizes.M27:
                    case BoltSizes.M33:
                    case BoltSizes.M39:
                    case BoltSizes.M45:
                        ValidBoltSelected = ActiveSensor.Size == SensorSize.OneHalf;
                        break;
                    case BoltSizes.M56:
                    case BoltSizes.M64:
                    case BoltSizes.M72:
                    case BoltSizes.M52:
                    case BoltSizes.M60:
                    case BoltSizes.M80:
                    case BoltSizes.M90:
                    case BoltSizes.M100:
                        ValidBoltSelected = ActiveSensor.Size == SensorSize.ThreeFourths;
                        break;
                }
            }

            return ValidBoltSelected;
        }

        /// <summary>
        /// Uses the same bolt groups as ValidateSensorSize and returns NotSelected for NotSelected
        /// or any size not listed, giving the sensor size the chosen bolt needs.
        /// </summary>
        public SensorSize CorrectSensorSize()
        {
            switch (MeasuringBoltSelected)
            {
                case BoltSizes.M12:
                case BoltSizes.M14:
                    return SensorSize.OneEighth;
                case BoltSizes.M16:
                case BoltSizes.M20:
                case BoltSizes.M18:
                    return SensorSize.ThreeEighths;
                case BoltSizes.M24:
                case BoltSizes.M30:
                case BoltSizes.M36:
                case BoltSizes.M42:
                case BoltSizes.M48:
                case BoltSizes.M22:
                case BoltSizes.M27:
                case BoltSizes.M33:
                case BoltSizes.M39:
                case BoltSizes.M45:
                    return SensorSize.OneHalf;
                case BoltSizes.M56:
                case BoltSizes.M64:
                case BoltSizes.M72:
                case BoltSizes.M52:
                case BoltSizes.M60 :
                case BoltSizes.M80:
                case BoltSizes.M90:
                case BoltSizes.M100:
                    return SensorSize.ThreeFourths;
            }

            return SensorSize.NotSelected;
        }

        /// <summary>
        /// RemoveActiveSensor runs first, which saves JSON null and resets the bolt choice; First
        /// throws InvalidOperationException for an unknown tag, before any zero is sent.
        /// </summary>
        public void SetCalibrationSensor(string tag)
        {
            RemoveActiveSensor();
            CalibrationSensor = _calibrationService.Sensors.First(x => x.Tag == tag);
            _max2Serial.SetZeroFromCalibration(CalibrationSensor.ZeroValueFromCalibration);
        }

        /// <summary>
        /// Does nothing without an active sensor, and assigns only when no group is set yet, so the
        /// first group stays until the active sensor is replaced.
        /// </summary>
        public void SetProjectGroupId(Guid groupId)
        {

            if (ActiveSensor == null)
            {
                return;
            }

            if (ActiveSensor.ActiveProjectGroupId == Guid.Empty)
            {
                ActiveSensor.ActiveProjectGroupId = groupId;
                SaveActiveSensor();
            }

        }
    }

}
