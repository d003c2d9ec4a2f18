/*
 * Plain settable data passed as a navigation payload; no logic checks how its flags combine, so
 * the readers decide that.
 */
using System;
using System.Collections.Generic;
using ElneRa.Core.Models;
namespace ElneRa.Measuring.Navigation
{
    public class ScanTagsContainer : INavigationPayload
    {
        public bool ScanAll { get; set; }
        public ProjectGroup ReturnToGroup { get; set; }
        /// <summary>
        /// Starts null; nothing here supplies an empty default.
        /// </summary>
        public IEnumerable<Bolt> Bolts { get; set; }
        public Bolt RetagBolt { get; set; }
        public bool ScanForMeasure { get; set; }
        public bool ScanAndHighLight { get; set; }
        public string LastCapturedBolt { get; set; }
        public Guid RetagProjectId { get; set; }
    }
}
