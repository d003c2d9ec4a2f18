/*
 * Sensor taken into use, adding the UTC time it was taken up and a project group id. It is built
 * from a Sensor by copying selected fields, and ToSensor turns it back into a plain Sensor.
 */
using System;
using Newtonsoft.Json;
namespace ElneRa.Core.Models.Calibration
{
    public class CurrentSensor : Sensor
    {
        public DateTime StartTime { get; set; }

        public Guid ActiveProjectGroupId { get; set; } = Guid.Empty;

        public CurrentSensor() { }

        /// <summary>
        /// A null sensor leaves every field at its default. Otherwise StartTime is stamped with the
        /// current UTC time. Added, Measurement, ReferenceLength and UserId are not copied and keep
        /// their defaults.
        /// </summary>
        public CurrentSensor(Sensor sensor)
        {
            if (sensor != null)
            {
                Size = sensor.Size;
                Frequency = sensor.Frequency;
                HasTag = sensor.HasTag;
                Tag = sensor.Tag;
                SerialNumber = sensor.SerialNumber;
                NumberOfMeasurements = sensor.NumberOfMeasurements;

                CalibrationRodSerialNumber = sensor.CalibrationRodSerialNumber;
                LastCalibration = sensor.LastCalibration;
                StartTime = DateTime.UtcNow;
                WasChanged = sensor.WasChanged;
                ZeroValueFromCalibration = sensor.ZeroValueFromCalibration;
            }
        }

        /// <summary>
        /// The returned Sensor does not carry StartTime, ActiveProjectGroupId or
        /// ZeroValueFromCalibration.
        /// </summary>
        public Sensor ToSensor()
        {
            return new Sensor
            {
                Size = Size,
                Frequency = Frequency,
                HasTag = HasTag,
                Tag = Tag,
                SerialNumber = SerialNumber,
                NumberOfMeasurements = NumberOfMeasurements,
                CalibrationRodSerialNumber = CalibrationRodSerialNumber,
                LastCalibration = LastCalibration,
                WasChanged = WasChanged
            };
        }
    }
}
