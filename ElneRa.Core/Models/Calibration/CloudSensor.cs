/*
 * Table-storage row for a sensor. Sensor.Parse fills it, and its own Parse rebuilds a Sensor from
 * it. Enums are kept as ints and the measurement as a JSON string, so each stored value is a plain
 * table type.
 */
using System;
using ElneRa.Core.Events;
using Microsoft.Azure.Cosmos.Table;
using Newtonsoft.Json;
namespace ElneRa.Core.Models.Calibration
{
    public class CloudSensor : TableEntity
    {
        public int Size { get; set; }

        public int Frequency { get; set; }

        public string Tag { get; set; }

        public string SerialNumber { get; set; }

        public string CalibrationRodSerialNumber { get; set; }

        public DateTime Added { get; set; }

        public DateTime LastCalibration { get; set; }

        public int NumberOfMeasurements { get; set; }

        public string UserId { get; set; }

        public string mesuringResult { get; set; }
        public double ReferenceLength { get; set; }

        /// <summary>
        /// Size and Frequency are cast straight back to the enums, so a stored 2 becomes
        /// (SensorSize)2 even if no member has that value. The serial number comes from RowKey. The
        /// JSON text "null", which Sensor.Parse writes for a missing measurement, deserializes to a
        /// null Measurement.
        /// </summary>
        public Sensor Parse()
        {
            return new Sensor()
            {
                Size = (SensorSize)Size,
                Frequency = (SensorFrequency)Frequency,
                Tag = Tag,
                SerialNumber = RowKey,
                CalibrationRodSerialNumber = CalibrationRodSerialNumber,
                Added = Added,
                LastCalibration = LastCalibration,
                NumberOfMeasurements = NumberOfMeasurements,
                Measurement = mesuringResult == null ? null : JsonConvert.DeserializeObject<MeasuringResult>(mesuringResult),
                UserId = UserId,
                ReferenceLength = ReferenceLength
            };
        }

        public CloudSensor()
        {
        }
    }
}
