/*
 * Bindable rod model whose properties mostly raise PropertyChanged through Prism's SetProperty.
 * Parse maps it to a CloudRod table row keyed by serial number, and CloudRod.Parse maps the row
 * back.
 */
using System;
using ElneRa.Core.Events;
using ElneRa.Core.Extensions;
using Newtonsoft.Json;
using Prism.Mvvm;
namespace ElneRa.Core.Models.Calibration
{
    public class Rod : BindableBase
    {
        private bool _hasTag;
        private string _tag = "";
        private double _apxLength;
        private bool _wasChanged;
        private string _serialNumber = "";


        /// <summary>
        /// Plain auto-property: changing Size raises no PropertyChanged, and Parse does not store
        /// it.
        /// </summary>
        public BoltSizes Size { get; set; }

        public bool HasTag { get => _hasTag; set { SetProperty(ref _hasTag, value); } }

        public string Tag
        {
            get => _tag;
            // A non-empty value also sets HasTag to true. Null or empty leaves HasTag as it was,
            // so clearing Tag does not clear HasTag.
            set
            {
                SetProperty(ref _tag, value);
                if (string.IsNullOrEmpty(value)) return;
                HasTag = true;
            }
        }

        public double ApxLength { get => _apxLength; set { SetProperty(ref _apxLength, value); } }

        public bool WasChanged { get => _wasChanged; set { SetProperty(ref _wasChanged, value); } }

        public DateTime Created { get; set; } = DateTime.Now;



        public string SerialNumber { get => _serialNumber; set => SetProperty(ref _serialNumber, value); }

        public MeasuringResult Mesurment { get; set; }

        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                return SerialNumber;
            }
        }




        private bool _reTag;
        public bool reTag
        {
            get { return _reTag; }
            set
            {
                SetProperty(ref _reTag, value);
            }
        }

        public int NumberOfCalibrations { get; set; }

        /// <summary>
        /// Only the measurement, key, Created, Tag, ApxLength and NumberOfCalibrations reach the
        /// row; HasTag, WasChanged, reTag and Size are not stored. A null Mesurment is written as
        /// the JSON text "null", and reference loops are skipped rather than making the serializer
        /// throw.
        /// </summary>
        public CloudRod Parse(string partitionKey)
        {
            return new CloudRod()
            {
                MesuringResult = JsonConvert.SerializeObject(Mesurment, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { PreserveReferencesHandling = PreserveReferencesHandling.Arrays, ReferenceLoopHandling = ReferenceLoopHandling.Ignore }),
                PartitionKey = partitionKey,
                RowKey = SerialNumber,
                Created = Created,
                Tag = Tag,
                ApxLength = ApxLength,
                NumberOfCalibrations = NumberOfCalibrations,
            };
        }
    }
}
