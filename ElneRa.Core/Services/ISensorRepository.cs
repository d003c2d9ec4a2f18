/*
 * Declares sensor storage: reading all sensors or cloud sensor data as observable collections,
 * adding sensors locally or to the cloud, and saving locally.
 */
namespace ElneRa.Core.Services
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Models.Calibration;

public interface ISensorRepository
    {
        ObservableCollection<Sensor> GetCloudSensorData();

        void SaveCloudCalibrationsLocally();

        ObservableCollection<Sensor> GetAllSensors();

        void SaveLocally();


        /// <summary>
        /// Takes a plain List, unlike the observable collections returned above.
        /// </summary>
        void UpdateCloudSensors(List<Sensor> sensors);


        void AddSensor(Sensor sensor);

        void AddSensorToCloud(Sensor sensor);
    }


}
