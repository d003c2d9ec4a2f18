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
        /// Takes a whole list, despite the singular parameter name.
        /// </summary>
        void UpdateCloudSensors(List<Sensor> sensor);


        void AddSensor(Sensor sensor);

        void AddSensorToCloud(Sensor sensor);
    }


}
