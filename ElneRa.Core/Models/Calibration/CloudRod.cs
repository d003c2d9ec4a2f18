/*
 * Table-storage row for a rod. Rod.Parse builds it, and its own Parse builds a Rod back from it.
 * The measuring result is kept as a JSON string because the table stores only plain property
 * values.
 */
using System;
using ElneRa.Core.Events;
using Microsoft.Azure.Cosmos.Table;
using Newtonsoft.Json;
namespace ElneRa.Core.Models.Calibration
{
    public class CloudRod : TableEntity
    {
        public string MesuringResult { get; set; }

        public string Tag { get; set; }

        public double ApxLength { get; set; }

        public string SerialNumber { get; set; }

        public DateTime Created { get; set; } = DateTime.Now;

        public int NumberOfCalibrations { get; set; }

        /// <summary>
        /// The serial number is read from RowKey, not from the SerialNumber property. A null
        /// MesuringResult gives a null Mesurment.
        /// </summary>
        public Rod Parse()
        {
            return new Rod()
            {
                SerialNumber = RowKey,
                Created = this.Created,
                Tag = this.Tag,
                ApxLength = this.ApxLength,
                NumberOfCalibrations = NumberOfCalibrations,
                Mesurment = MesuringResult == null ? null : JsonConvert.DeserializeObject<MeasuringResult>(MesuringResult),
            };
        }

        public CloudRod()
        {
        }

    }
}
