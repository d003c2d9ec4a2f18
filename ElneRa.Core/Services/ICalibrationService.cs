/*
 * A contract that holds local and cloud collections of sensors and rods plus the last calibrated
 * sensor. It adds items, removes them by wrapping them as trash objects, and saves local or cloud
 * data separately.
 */
namespace ElneRa.Core.Services
{
    using Models.Calibration;
    using System.Collections.ObjectModel;

    public interface ICalibrationService
    {
        ObservableCollection<Sensor> Sensors { get; set; }
        ObservableCollection<Sensor> CloudSensors { get; set; }
        ObservableCollection<Rod> Rods { get; set; }
        ObservableCollection<Rod> CloudRods { get; set; }
        Sensor LastCalibratedSensor { get; set; }

        void Initialize();
        void AddRod(Rod rod);
        void AddSensor(Sensor sensor);
        void SaveAll();
        void SaveCloudData();
        /// <summary>
        /// Takes a TrashSensor, not a Sensor, so the caller must wrap the sensor first.
        /// </summary>
        void RemoveSensor(TrashSensor selectedSensor);
        void RemoveRod(TrashRod selectedRod);
    }


}
