/*
 * Holds the local and cloud lists of sensors and rods for the application, filled from the sensor
 * and rod repositories. Initialize loads each list only while it is null, and loads the cloud
 * lists only when a connectivity check succeeds. Removing an item first passes it to the recycle
 * service, then drops it from the local list and saves. SaveAll writes both repositories locally
 * and publishes UpdateSettingsEvent, and SaveCloudData pushes the local lists up and reloads the
 * cloud sensors.
 */
using ElneRa.Core.Events;
using ElneRa.Core.Models.Calibration;
using ElneRa.Core.Repositories;
using Prism.Events;
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Linq;

namespace ElneRa.Core.Services
{
    public class CalibrationService : BindableBase, ICalibrationService
    {
        private readonly ISensorRepository _sensorRepository;
        private readonly IRodRepository _rodRepository;
        private readonly IRecycleService _recycleService;
        private readonly IEventAggregator _eventAggregator;
        private ObservableCollection<Sensor> _sensorCollection;
        private ObservableCollection<Sensor> _cloudSensorCollection;
        private ObservableCollection<Rod> _rodCollection;
        private ObservableCollection<Rod> _cloudRodCollection;

        public CalibrationService(ISensorRepository sensorRepository, IRodRepository rodRepository, IRecycleService recycleService, IEventAggregator eventAggregator)
        {
            _sensorRepository = sensorRepository;
            _rodRepository = rodRepository;
            _recycleService = recycleService;
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// The null checks make repeated calls cheap: each list is loaded at most once unless it is
        /// set back to null.
        /// </summary>
        public void Initialize()
        {
            if (Rods == null)
                LoadRods();

            if (Sensors == null)
                LoadSensors();

            // Cloud lists load only when a connection check within 1000 ms succeeds; otherwise
            // they stay null, and AddRod or AddSensor only write to the cloud.
            if (ConnectivityService.DoWeHaveInternetConnection(1000))
            {
                if(CloudRods == null)
                    LoadCloudRods();

                if(CloudSensors == null)
                    LoadCloudSensors();
            }
            
            

        }

        /// <summary>
        /// Bound through BindableBase, so replacing the collection notifies the UI; changes inside
        /// it are reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<Sensor> Sensors
        {
            get => _sensorCollection;
            set => SetProperty(ref _sensorCollection, value);
        }

        public ObservableCollection<Sensor> CloudSensors
        {
            get => _cloudSensorCollection;
            set => SetProperty(ref _cloudSensorCollection, value);
        }

        public ObservableCollection<Rod> Rods
        {
            get => _rodCollection;
            set => SetProperty(ref _rodCollection, value);
        }

        public ObservableCollection<Rod> CloudRods
        {
            get => _cloudRodCollection;
            set => SetProperty(ref _cloudRodCollection, value);
        }

        public Sensor LastCalibratedSensor { get; set; }
        public IEventAggregator EventAggregator { get; }

        private void LoadRods()
        {
            this.Rods = _rodRepository.GetAllLocally();
        }

        private void LoadCloudRods()
        {
            this.CloudRods = _rodRepository.GetRodsFromExternal();
        }

        private void LoadSensors()
        {
            this.Sensors = _sensorRepository.GetAllSensors();
        }
        
        private void LoadCloudSensors()
        {
            this.CloudSensors = _sensorRepository.GetCloudSensorData();
        }

        /// <summary>
        /// Local files are written before UpdateSettingsEvent is published, so subscribers that
        /// reload see the saved state.
        /// </summary>
        public void SaveAll()
        {
            _sensorRepository.SaveLocally();
            _rodRepository.SaveLocally();

            _eventAggregator.GetEvent<UpdateSettingsEvent>().Publish();
        }

        /// <summary>
        /// The trashed sensor is stored in the recycle file before it is removed from Sensors, and
        /// SaveAll then persists the smaller list.
        /// </summary>
        public void RemoveSensor(TrashSensor trashSensor)
        {
            _recycleService.Recycle(trashSensor);

            Sensors.Remove(trashSensor.TrashedSensor);
            SaveAll();
        }

        public void RemoveRod(TrashRod trashRod)
        {
            _recycleService.Recycle(trashRod);
            Rods.Remove(trashRod.TrashedRod);
            SaveAll();
        }

        /// <summary>
        /// Only the cloud side changes: the rod is written to the cloud, then added to CloudRods
        /// when that list was loaded; Rods is not touched.
        /// </summary>
        public void AddRod(Rod rod)
        {
            _rodRepository.AddRodToCloud(rod);
            CloudRods?.Add(rod);
        }

        public void AddSensor(Sensor sensor)
        {
            _sensorRepository.AddSensorToCloud(sensor);
            CloudSensors?.Add(sensor);
        }

        /// <summary>
        /// The repositories send only changed items upward; afterwards CloudSensors is replaced by
        /// a fresh read, while CloudRods keeps its earlier contents.
        /// </summary>
        public void SaveCloudData()
        {
            _sensorRepository.UpdateCloudSensors(Sensors.ToList());
            _rodRepository.UpdateCloudRods(Rods.ToList());
            LoadCloudSensors();
        }
    }
}
