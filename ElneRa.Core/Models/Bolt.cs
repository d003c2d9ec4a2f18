/*
 * Bolt is a bindable record of one bolt: its size, material, type, supplier details, tag and
 * ultrasonic settings, plus the date-ordered list of Elongation readings taken on it. The first
 * reading by date serves as the reference and later ones as measurements; the Reference,
 * ReferenceLength and Measurements views all rely on the Elongations getter re-sorting the list on
 * each read. AddElongation and DeleteData change that list, then raise change notices for the
 * last-measurement summary strings and stamp ModifiedUtcDateTime. ApxLength is derived from size,
 * type and thread length unless an explicit value has been stored.
 */
namespace ElneRa.Core.Models
{
    using Newtonsoft.Json;
    using Prism.Mvvm;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;

    public class Bolt : BindableBase
    {
        /// <summary>
        /// Zero means no explicit length has been stored, so the getter derives one instead.
        /// </summary>
        private double _apxLength;
        private double _threadLength;
        private int _boltNumber;
        private string _Flange;
        private bool _hasTag;
        private string _NrWashers;
        private string _productionBatch;
        private string _SpringConstant;
        private string _supplierName;
        private string _tag;
        private double _gain;
        private int _displayOrder;
        /// <summary>
        /// Plain integer with no change notification; nothing in this class changes it.
        /// </summary>
        private int _version = 0;

        /// <summary>
        /// Leaves ParentGroupReference and Id as Guid.Empty and ModifiedUtcDateTime null until they
        /// are assigned.
        /// </summary>
        public Bolt()
        {
        }

        public Bolt(Guid parentGroupReference)
        {
            // Id is not set here, so the caller must assign it.
            this.ParentGroupReference = parentGroupReference;
            this.UpdateModifiedDate();
        }

        public int Version
        {
            get { return this._version; }
            set { this._version = value; }
        }

        private double _correction;

        private double _range;

        private double _delay;

        private bool _usedInGroup;

        public bool UsedInGroup
        {
            get { return this._usedInGroup; }
            set { this._usedInGroup = value; }
        }

        /// <summary>
        /// ApxLength is raised as well because its derived value depends on the size.
        /// </summary>
        public BoltSizes BoltSize
        {
            get => this._boltSize;
            set
            {
                this.SetProperty(ref this._boltSize, value);
                this.RaisePropertyChanged("ApxLength");
            }
        }

        public Materials Material
        {
            get => this._material;
            set => this.SetProperty(ref this._material, value);
        }

        public BoltTypes BoltType
        {
            get => this._boltType;
            set => this.SetProperty(ref this._boltType, value);
        }

        public double Gain
        {
            get { return this._gain; }
            set { this._gain = value; }
        }

        /// <summary>
        /// While no explicit length is stored, a ThreadRod returns its thread length as it is;
        /// other types add size / 1.6 for thread engagement. For example, a size name that parses
        /// to 16 with a thread length of 50 gives 50 + 10 = 60.
        /// </summary>
        public double ApxLength
        {
            get
            {
                // Storing 0 through the setter switches back to the derived value.
                if (this._apxLength == 0)
                {
                    if (this.BoltType == BoltTypes.ThreadRod)
                    {
                        return this._threadLength;
                    }

                    if (this._boltSize is BoltSizes.NotSelected)
                    {
                        return 0;
                    }

                    // The numeric size comes from the enum member's name with "M" stripped; any
                    // name that does not then parse as an integer yields 0.
                    if (!int.TryParse(this._boltSize.ToString().Replace("M", ""), out int boltSize))
                    {
                        return 0;
                    }

                    double estimatedThreadEngagementLength = boltSize / 1.6;
                    return this._threadLength + estimatedThreadEngagementLength;
                }

                return this._apxLength;
            }
            set => this.SetProperty(ref this._apxLength, value);
        }

        public double ThreadLength
        {
            get => this._threadLength;
            // ApxLength is raised as well because the derived length is built on the thread
            // length.
            set
            {
                this.SetProperty(ref this._threadLength, value);
                this.RaisePropertyChanged("ApxLength");
            }
        }

        public string NrWashers
        {
            get => this._NrWashers;
            set => this.SetProperty(ref this._NrWashers, value);
        }

        public string Flange
        {
            get => this._Flange;
            set => this.SetProperty(ref this._Flange, value);
        }

        public string SpringConstant
        {
            get => this._SpringConstant;
            set => this.SetProperty(ref this._SpringConstant, value);
        }


        public int BoltNumber
        {
            get => this._boltNumber;
            set => this.SetProperty(ref this._boltNumber, value);
        }

        public bool HasTag
        {
            get => this._hasTag;
            set => this.SetProperty(ref this._hasTag, value);
        }

        public string Tag
        {
            get => this._tag;
            // Setting a non-empty tag turns HasTag on, but clearing the tag leaves HasTag as it
            // was, which is why DeleteData resets it explicitly.
            set
            {
                this.SetProperty(ref this._tag, value);
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                this.HasTag = true;
            }
        }

        public string ProductionBatch
        {
            get => this._productionBatch;
            set => this.SetProperty(ref this._productionBatch, value);
        }

        public string SupplierName
        {
            get => this._supplierName;
            set => this.SetProperty(ref this._supplierName, value);
        }

        public int DisplayOrder
        {
            get { return this._displayOrder; }
            set { this._displayOrder = value; }
        }

        /// <summary>
        /// Trigger, Correction, Range, Delay and ProjectReference are plain fields whose properties
        /// raise no change notice.
        /// </summary>
        private Point _trigger;
        private BoltSizes _boltSize;
        private Materials _material;
        private BoltTypes _boltType;
        private Guid _projectReference;
        private ObservableCollection<Elongation> _elongations = new ObservableCollection<Elongation>();

        public Point Trigger
        {
            get => this._trigger;
            set { this._trigger = value; }
        }

        public double Correction
        {
            get { return this._correction; }
            set { this._correction = value; }
        }

        public double Range
        {
            get { return this._range; }
            set { this._range = value; }
        }

        public double Delay
        {
            get { return this._delay; }
            set { this._delay = value; }
        }

        public Guid ProjectReference { 
            get {
                return this._projectReference;
            }
            set {
                this._projectReference = value;
            }
        }
        /// <summary>
        /// Every read sorts the backing collection in place by Date and hands back that same
        /// instance, so adding to the result adds to the stored list.
        /// </summary>
        public ObservableCollection<Elongation> Elongations
        {
            get
            {
                return SortByDate(this._elongations);
            }
            set { this._elongations = value; }
        }

        public DateTime? ModifiedUtcDateTime { get; set; }

        [JsonProperty]
        public byte[] ReferenceGraph { get; set; }

        [JsonIgnore]
        public int NumberOfMeasurements => this.Elongations.Count;

        [JsonProperty]
        public Guid Id { get; set; }

        //the reference to a parent( or the parent its self)
        public Guid ParentGroupReference { get; set; }

        /// <summary>
        /// Built from BoltNumber on each read; the property itself raises no change notice.
        /// </summary>
        public string BoltDisplayName => $"Bolt {this.BoltNumber}";

        [JsonIgnore]
        public bool NoMeasurements => !this.Elongations.Any();

        [JsonIgnore]
        public double SpringConstantParsed
        {
            get
            {
                _ = double.TryParse(this.SpringConstant, out double sc);
                return sc;
            }
        }

        /// <summary>
        /// Skips the first reading by date, which is the reference.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<Elongation> Measurements => this.Elongations.Skip(1);

        [JsonIgnore]
        public IEnumerable<Elongation> Reference
        {
            get
            {
                if (this.Elongations == null || !this.Elongations.Any())
                {
                    return new Elongation[0];
                }

                return new List<Elongation>()
                {
                this.Elongations.First()
                };
            }
        }

        /// <summary>
        /// Reference length should allways be the first measurement, id=1
        /// </summary>
        [JsonIgnore]
        public double ReferenceLength
        {
            // Returns 0 when there are no readings.
            get
            {
                if (this.Elongations == null || !this.Elongations.Any())
                {
                    return 0;
                }

                return this.Elongations
                    .First().Length;
            }
        }

        [JsonIgnore]
        public Elongation LastMeasurement
        {
            get
            {
                if (this.Elongations.Count > 0)
                {
                    return this.Elongations
                                .OrderBy(m => m.Date)
                                .Last();
                }

                return null;
            }
        }

        [JsonIgnore]
        public double LastGain => this.LastMeasurement?.Gain ?? 0;

        [JsonIgnore]
        public string LastGainString => this.LastMeasurement?.GainString ?? "-";

        [JsonIgnore]
        public string LastMeasurementLength => this.LastMeasurement?.MeasurementString ?? "-";

        [JsonIgnore]
        public string LastMeasurementTime => this.LastMeasurement?.DateString ?? "-";

        /// <summary>
        /// RaiseChanges runs after the clear so the bound summary strings fall back to "-".
        /// </summary>
        public void DeleteData()
        {
            this.Elongations.Clear();
            this.RaiseChanges();
            this.ReferenceGraph = null;
            this.Tag = string.Empty;
            // Needed because the Tag setter never clears HasTag.
            this.HasTag = false;
            this.UpdateModifiedDate();
        }

        public void AddReferenceGraph(byte[] graph)
        {
            this.ReferenceGraph = graph;
            this.UpdateModifiedDate();
        }

        /// <summary>
        /// Count is read before the add, so the first reading gets index 0 and is named
        /// "Reference", the second "Elongation 1", and so on.
        /// </summary>
        public void AddElongation(double length, byte[] graph, double correlation, double gain, double delay, double range, double temperature, Point? trigger, string auditInfo)
        {
            this.Elongations.Add(new Elongation(this.Elongations.Count, length, correlation, graph, gain, delay, range, temperature, trigger, null, auditInfo));
            this.RaiseChanges();
            this.UpdateModifiedDate();
        }

        public void UpdateModifiedDate()
        {
            this.ModifiedUtcDateTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Only the three summary strings are raised; LastGain, NumberOfMeasurements and
        /// NoMeasurements get no notice here.
        /// </summary>
        private void RaiseChanges()
        {
            this.RaisePropertyChanged("LastMeasurementTime");
            this.RaisePropertyChanged("LastMeasurementLength");
            this.RaisePropertyChanged("LastGainString");
        }

        /// <summary>
        /// Sorts into a copy, then clears and refills the same instance so existing bindings keep
        /// their collection. Clear raises a reset, and each re-add raises its own add. OrderBy is
        /// stable, so readings with equal dates keep their relative order.
        /// </summary>
        public static ObservableCollection<Elongation> SortByDate(ObservableCollection<Elongation> elongations)
        {
            var modifiedList = new ObservableCollection<Elongation>(elongations.OrderBy(p => p.Date));

            elongations.Clear();

            foreach (var elongation in modifiedList)
            {
                elongations.Add(elongation);
            }

            return elongations;
        }
    }

}
