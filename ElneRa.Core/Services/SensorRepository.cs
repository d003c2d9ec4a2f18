/*
 * Stores sensors locally in zip files through ZipConsumer and syncs them with an Azure table named
 * Sensors. The local list is cached in _sensors: the first GetAllLocally or GetAllSensors call
 * reads sensors.zip, and later calls return the same instance while it holds any item. Reading the
 * cloud replaces the contents of _cloudSensors and saves that copy to sensorsCloud.zip. Writes
 * convert each sensor with Parse(PartitionKey) and send it as an InsertOrMerge, so every row goes
 * into one partition.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using ElneRa.Core.Models.Calibration;
using Microsoft.Azure.Cosmos.Table;

namespace ElneRa.Core.Services
{
    public class SensorRepository : ZipConsumer, ISensorRepository
    {
        private ObservableCollection<Sensor> _cloudSensors;
        private ObservableCollection<Sensor> _sensors;
        private const string fileName = "sensors.zip";
        private const string Key = "<ZIP_PASSWORD>";
        public const string PartitionKey = "notused";
        const string tableName = "Sensors";

        private CloudStorageAccount storageAccount;
        private readonly CloudTableClient _cloudTableClient;
        private readonly CloudTable _table;


        /// <summary>
        /// GetTableReference only builds a reference to the table; it does not create it.
        /// </summary>
        public SensorRepository()
        {
            _cloudSensors = new ObservableCollection<Sensor>();
            _sensors = new ObservableCollection<Sensor>();
            storageAccount = CloudStorageAccount.Parse(conString);
            _cloudTableClient = storageAccount.CreateCloudTableClient(new TableClientConfiguration());
            _table = _cloudTableClient.GetTableReference(tableName);
        }

        /// <summary>
        /// Runs an unfiltered query over the whole table, then clears and refills the same
        /// collection so existing bindings see the new rows.
        /// </summary>
        public ObservableCollection<Sensor> GetCloudSensorData()
        {
            TableQuery<CloudSensor> query = new TableQuery<CloudSensor>();

            var rows = _table.ExecuteQuery(query).ToList();

            _cloudSensors.Clear();
            foreach (var item in rows)
            {
                _cloudSensors.Add(item.Parse());
            }

            SaveCloudLocally();

            return _cloudSensors;

        }

        public void SaveCloudLocally()
        {

            Save(fileNameCloud, _cloudSensors, Key);

        }
        

        public void AddSensorToCloud(Sensor sensor)
        {
            var cloudSensor = sensor.Parse(PartitionKey);

            // InsertOrMerge merges into a row with the same partition and row keys if one exists,
            // and inserts it otherwise.
            TableOperation insertOrMergeOperation = TableOperation.InsertOrMerge(cloudSensor);
            TableResult result = _table.Execute(insertOrMergeOperation);
            var x = (result.Result as CloudSensor).Parse();

        }

        public void SaveCloudCalibrationsLocally()
        {

        }

        /// <summary>
        /// An empty cache counts as not loaded, so while it stays empty each call checks the file
        /// again; loading from the file replaces the cached instance.
        /// </summary>
        public ObservableCollection<Sensor> GetAllLocally()
        {
            if (_sensors.Count > 0)
                return _sensors;

            FileInfo info = new FileInfo(DefaultPath(fileName));
            if (info.Exists)
            {
                _sensors = GetZippedObject<ObservableCollection<Sensor>>(fileName, Key);
            }
            else
            {
                _sensors = new ObservableCollection<Sensor>();
            }

            return _sensors;
        }

        public void Save()
        {
            Save(fileName, _sensors, Key);
        }

        public void AddSensor(Sensor thisSensor)
        {
            _sensors.Add(thisSensor);
        }

        public void RemoveSensor(Sensor thisSensor)
        {
            _sensors.Remove(thisSensor);
        }

        public void SaveLocally()
        {
            Save(fileName, _sensors, Key);
        }

        /// <summary>
        /// Works the same way as GetAllLocally and shares its cache, so both return the same
        /// collection.
        /// </summary>
        public ObservableCollection<Sensor> GetAllSensors()
        {

            if (_sensors.Count > 0)
                return _sensors;

            FileInfo info = new FileInfo(DefaultPath(fileName));
            if (info.Exists)
            {
                _sensors = GetZippedObject<ObservableCollection<Sensor>>(fileName, Key);
            }
            else
            {
                _sensors = new ObservableCollection<Sensor>();
            }

            return _sensors;
        }

        private const string fileNameCloud = "sensorsCloud.zip";
        const string KeyCloud = "<ZIP_PASSWORD>";
        const string conString = "UseDevelopmentStorage=true";

        /// <summary>
        /// Only sensors with WasChanged set are sent, one InsertOrMerge each; the flag is not reset
        /// here.
        /// </summary>
        public void UpdateCloudSensors(List<Sensor> sensors)
        {

            var changedSensors = sensors.Where(x=>x.WasChanged);

            foreach (var item in changedSensors)
            {
                TableOperation insertOrMergeOperation = TableOperation.InsertOrMerge(item.Parse(PartitionKey));
                TableResult result = _table.Execute(insertOrMergeOperation);
                var x = (result.Result as CloudSensor).Parse();
            }

        }
    }
}
