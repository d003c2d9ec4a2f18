/*
 * A contract for two sensors chosen by tag string, one active for measuring and one for
 * calibration, together with the selected bolt size and a flag for whether it is valid. It also
 * covers a timer reset, notice of a captured measurement, sensor-size checks and a project group
 * id. The result enum shares this file but sits in the Models namespace.
 */
namespace ElneRa.Core.Services
{
using Microsoft.Azure.Cosmos.Table;
using Models;
using Models.Calibration;
using Prism.Events;
using System;

public interface IActiveSensorService
    {
        CurrentSensor ActiveSensor { get; set; }
        Models.Calibration.Sensor CalibrationSensor { get; set; }
        BoltSizes MeasuringBoltSelected { get; set; }
        bool ValidBoltSelected { get; set; }

        void Initialize();

        /// <summary>
        /// The outcome is returned as Set, NotFound or CalibrationTooOld rather than as a bool.
        /// </summary>
        ActiveSensorResponse SetActiveSensor(string tag);

        void SetCalibrationSensor(string tag);

        void RemoveActiveSensor();

        void ResetTimer();

        void MeasurementCaptured();

        bool ValidateSensorSize(BoltSizes boltSizes);

        void SetProjectGroupId(Guid groupId);

        /// <summary>
        /// Returns the calibration SensorSize type, fully qualified to tell it apart from other
        /// names in scope.
        /// </summary>
        ElneRa.Core.Models.Calibration.SensorSize CorrectSensorSize();
        /// <summary>
        /// A parameterless overload of the BoltSizes-taking check above.
        /// </summary>
        bool ValidateSensorSize();
    }
}

namespace ElneRa.Core.Models
{
    public enum ActiveSensorResponse
    {
        Set,
        NotFound,
        CalibrationTooOld
    }
}
