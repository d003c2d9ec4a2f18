/*
 * Bindable sensor model. CurrentSensor copies from it, and Parse turns it into a CloudSensor row
 * that CloudSensor.Parse turns back. Size, Frequency, HasTag, Tag and SerialNumber raise
 * PropertyChanged through SetProperty; the other properties are plain auto-properties without
 * notification.
 */
using System;
using ElneRa.Core.Events;
using ElneRa.Core.Extensions;
using Newtonsoft.Json;
using Prism.Mvvm;
namespace ElneRa.Core.Models.Calibration
{
    public class Sensor : BindableBase
    {
        private SensorSize _size;
        private bool _hasTag;
        private SensorFrequency _frequency;

        public SensorSize Size { get => _size; set => SetProperty(ref _size, value); }

        public SensorFrequency Frequency { get => _frequency; set => SetProperty(ref _frequency, value); }

        public bool HasTag { get => _hasTag; set => SetProperty(ref _hasTag, value); }

        private string _tag = "";
        /// <summary>
        /// Also automaticly sets HasTag.Set to true when the value is not null.
        /// </summary>
        public string Tag
        {
            get => _tag;
            set
            {
                // An empty string counts like null here. Neither one resets HasTag to false, so
                // HasTag stays true once any tag has been set.
                SetProperty(ref _tag, value);
                if (string.IsNullOrEmpty(value)) return;
                HasTag = true;
            }
        }



        private string _serialNumber = "";

        public string SerialNumber { get => _serialNumber; set => SetProperty(ref _serialNumber, value); }

        public DateTime Added { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Defaults to a fixed past date rather than the creation time, while Added defaults to
        /// UtcNow.
        /// </summary>
        public DateTime LastCalibration { get; set; } = new DateTime(year: 2000,month: 1, day: 1);

        public int NumberOfMeasurements { get; set; }
        public string CalibrationRodSerialNumber { get; set; }

        public MeasuringResult Measurement { get; set; }


        /// <summary>
        /// If not 0, Use Regular value with Use Reference value.
        /// </summary>
       public double ReferenceLength { get; set; }

        public bool WasChanged { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// ZeroValue is the echo measured when doing the regular calibration. eg rodsize * 2
        /// If you use reference rod, subtract this from measuredvalue
        /// </summary>
        public double? ZeroValueFromCalibration { get; set; }

        /// <summary>
        /// Joins the Description text of Size and Frequency with the serial number, separated by
        /// spaces. JsonIgnore keeps this computed value out of Json.NET output.
        /// </summary>
        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                return $"{Extensions.Extensions.Description(Size)} {Extensions.Extensions.Description( Frequency)} {SerialNumber}";
            }
        }


        /// <summary>
        /// Each row is keyed by SerialNumber under the given partition key, with enums stored as
        /// ints. WasChanged and ZeroValueFromCalibration are not written and come back as defaults.
        /// HasTag is not written either, but setting a non-empty Tag on load turns it back on. A
        /// null Measurement is serialized as the text "null".
        /// </summary>
        public CloudSensor Parse(string partitionKey)
        {
            return new CloudSensor()
            {
                PartitionKey = partitionKey,
                RowKey = SerialNumber,
                Tag = Tag,

                Frequency = (int)Frequency,
                Added = Added,
                Size = (int)Size,
                CalibrationRodSerialNumber = CalibrationRodSerialNumber,
                LastCalibration = LastCalibration,
                NumberOfMeasurements = NumberOfMeasurements,
                ReferenceLength = ReferenceLength,
                UserId = UserId,
                mesuringResult = JsonConvert.SerializeObject(Measurement, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings()
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.Arrays,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                }),


            };
        }
    }
}
