/*
 * Defines the measurement snapshot and the Prism event that publishes it. The constructor assigns
 * each argument to a public read-write property one to one. The object therefore stays mutable
 * after construction, and any subscriber can change fields that other holders of the same instance
 * will see.
 */
namespace ElneRa.Core.Events
{
    using System;
    using System.Windows;
    using Prism.Events;

    /// <summary>
    /// Snapshot of one measurement, passed to subscribers through MeasuringResultEvent and
    /// CalibrationMeasurementResultEvent.
    /// </summary>
    public class MeasuringResult
    {

        
        public MeasuringResult(
            double length, 
            byte[] graph, 
            byte[] referenceGraph, 
            double correlation, 
            double gain, 
            double delay, 
            double range, 
            double temperature, 
            Point? trigger, 
            string auditInfo
            )
        {
            this.Length = length;
            // The arrays are stored by reference, not copied, so later writes to the caller's
            // graph or referenceGraph show up here.
            this.Graph = graph;
            this.ReferenceGraph = referenceGraph;
            this.Correlation = correlation;
            this.Gain = gain;
            this.Delay = delay;
            this.Range = range;
            this.Temperature = temperature;
            this.Trigger = trigger;
            this.AuditInfo = auditInfo;
        }

        
        public double Length { get; set; }

        
        public byte[] Graph { get; set; }

        
        public byte[] ReferenceGraph { get; set; }

        
        public double Correlation { get; set; }

        
        public double Gain { get; set; }

        
        public double Delay { get; set; }

        
        public double Range { get; set; }

        
        public double Temperature { get; set; }

        
        /// <summary>
        /// Nullable, so a result can carry no trigger point at all. Check HasValue before reading
        /// it.
        /// </summary>
        public Point? Trigger { get; set; }

        public string AuditInfo { get; set; }
    }

    /// <summary>
    /// Subclassed by CalibrationMeasurementResultEvent, which Prism treats as a distinct event.
    /// </summary>
    public class MeasuringResultEvent : PubSubEvent<MeasuringResult>
    {
    }
}
