/*
 * Wrappers that pair a removed Sensor or Rod with the time of removal and two reason texts. The
 * DisplayName attribute gives each wrapper type a label.
 */
using System;
using System.ComponentModel;
namespace ElneRa.Core.Models.Calibration
{
    [DisplayName("Sensor")]
    public class TrashSensor
    {
        public DateTime TrashTime { get; set; } = DateTime.Now;

        public string RemoveReason { get; set; }

        public string Reason { get; set; }

        public Sensor TrashedSensor { get; set; }

        /// <summary>
        /// The sensor is stored as given, null included. TrashTime is stamped in local time at
        /// construction.
        /// </summary>
        public TrashSensor(Sensor targetSensor)
        {
            TrashedSensor = targetSensor;
        }
    }

    [DisplayName("Rod")]
    public class TrashRod
    {
        public DateTime TrashTime { get; set; } = DateTime.Now;

        public string RemoveReason { get; set; }

        public string Reason { get; set; }

        public Rod TrashedRod { get; set; }

        public TrashRod(Rod targetRod)
        {
            TrashedRod = targetRod;
        }
    }
}
