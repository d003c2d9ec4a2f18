/*
 * Elongation is one bindable bolt reading: its length, waveform bytes, correlation, temperature,
 * gain, delay, range, trigger point and audit text, stamped with the UTC time it was created. Most
 * values have private setters marked JsonProperty, so Json.NET can fill them on load while other
 * code sets them only through the constructor. DateString and the formatted gain and length
 * strings feed the bolt's last-measurement summaries.
 */
using Newtonsoft.Json;
using Prism.Mvvm;
using System;
using System.Windows;

namespace ElneRa.Core.Models
{
    public class Elongation : BindableBase
    {
        public const int GraphPoints = 250;

        private string _DisplayName;
        private string _comment;

        public Elongation()
        {

        }

        [JsonProperty]
        public byte[] Graph { get; private set; }
        [JsonProperty]
        public double Length { get; private set; }
        [JsonProperty]
        public double Temperature { get; private set; }
        [JsonProperty]
        public double Correlation { get; private set; }
        [JsonProperty]
        public DateTime Date { get; set; }
        [JsonProperty]
        public string Sm2DateString { get; set; }
        [JsonProperty]
        public double Gain { get; private set; }
        [JsonProperty]
        public double Delay { get; private set; }
        [JsonProperty]
        public double Range { get; private set; }
        [JsonProperty]
        public Point? Trigger { get; private set; }
        [JsonProperty]
        public string AuditInfo { get; private set; }
        [JsonProperty]
        public Guid Id { get; set; }

        public Guid BoltId { get; set; }

        [JsonIgnore]
        public string AuditInfoClear { get; set; }

        public int DisplayOrder { get; set; }

        public string DisplayName
        {
            get => this._DisplayName;
            set => this.SetProperty(ref this._DisplayName, value);
        }

        public string Comment
        {
            get => this._comment;
            set => this.SetProperty(ref this._comment, value);
        }

        /// <summary>
        /// Sm2DateString, when present, takes priority; otherwise Date is formatted month first
        /// with two-digit year.
        /// </summary>
        public string DateString
        {
            get
            {
                if (string.IsNullOrEmpty(this.Sm2DateString))
                {
                    return this.Date.ToString("MM.dd.yy HH:mm");
                }

                return this.Sm2DateString;
            }
        }

        public string GainString => this.Gain.ToString("F") ?? "";

        /// <summary>
        /// Two decimals followed by " mm", such as 12.30 mm for a length of 12.3.
        /// </summary>
        public string MeasurementString => this.Length.ToString("F") + " mm";

        public Elongation(int index, double length, double correlation, byte[] waves, double gain, double delay, double range, double temperature, Point? trigger, string name = null, string auditInfo = null)
        {
            this.Range = range;
            this.Delay = delay;
            this.Gain = gain;
            this.Graph = waves;
            this.Length = length;
            this.Temperature = temperature;
            this.Correlation = correlation;
            // The date is taken at construction, so ordering by Date follows the order in which
            // readings were created.
            this.Date = DateTime.UtcNow;
            // Index 0 or below is named "Reference"; any name that is passed in replaces this
            // label.
            this.DisplayName = index < 1
                ? "Reference"
                : $"Elongation {index}";

            if (name != null)
            {
                this.DisplayName = name;
            }

            if (auditInfo != null)
            {
                this.AuditInfo = auditInfo;
            }

            this.Trigger = trigger;
            this.AuditInfo = auditInfo;
        }
    }
}
