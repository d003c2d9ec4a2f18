/*
 * Reads SystemCalibration rows from the SystemCalibrations table, mirrors them into
 * SystemCalibrationCloud.zip and writes per-device rows. The constructor fills CloudCalibrations
 * from the table when a connection is reported and from the zip file otherwise. DeviceValidated
 * and CreateDevice write straight to the table by device id and leave CloudCalibrations and the
 * file as they are.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using Microsoft.Azure.Cosmos.Table;
namespace ElneRa.Core.Repositories
{
    public class SystemCalibrationRepository : ZipConsumer, ISystemCalibrationRepository
    {
        public const string PartitionKey = "notused";
        private const string tableName = "SystemCalibrations";
        private CloudStorageAccount storageAccount;
        private readonly CloudTableClient _cloudTableClient;
        private readonly CloudTable _table;

        const string conString = @"UseDevelopmentStorage=true";

        #region Cloud
        private const string fileNameCloud = @"SystemCalibrationCloud.zip";
        private const string KeyCloud = @"<zip-password>";
        public ObservableCollection<SystemCalibration> CloudCalibrations { get; private set; }

        #endregion

        public SystemCalibrationRepository()
        {
            // This must run before the load below. GetCloudCalibrationData adds into this
            // collection and GetAllLocally reads its Count, so both would throw on null.
            CloudCalibrations = new ObservableCollection<SystemCalibration>();

            storageAccount = CloudStorageAccount.Parse(conString);

            // Create the table client.
            _cloudTableClient = storageAccount.CreateCloudTableClient(new TableClientConfiguration());

            _table = _cloudTableClient.GetTableReference(tableName);

            // Loading from the table also saves the zip file, so a later offline start reads what
            // the last online start fetched.
            if (ConnectivityService.DoWeHaveInternetConnection(1000))
            {
                CloudCalibrations = GetCloudCalibrationData();
            }
            else
            {
                CloudCalibrations = GetAllLocally();
            }
        }

        public ObservableCollection<SystemCalibration> GetCloudCalibrationData()
        {
            TableQuery<SystemCalibration> query = new TableQuery<SystemCalibration>();

            // All rows are read before any is added, so a failing query throws and leaves the
            // collection and file untouched.
            var calibrations = _table.ExecuteQuery(query).ToList();

            // Rows are appended without clearing, so a second call adds each row again; two rows
            // read twice give four entries.
            foreach (var calibration in calibrations)
            {
                CloudCalibrations.Add(calibration);
            }

            SaveLocally();

            return CloudCalibrations;
        }

        public ObservableCollection<SystemCalibration> GetAllLocally()
        {
            // When the collection already has items, they are returned without reading the file.
            // Loading assigns a new collection to the property.
            if (CloudCalibrations.Count > 0) return CloudCalibrations;

            var fileinfo = new FileInfo(DefaultPath(fileNameCloud));
            if (fileinfo.Exists)
            {
                CloudCalibrations = GetZippedObject<ObservableCollection<SystemCalibration>>(fileNameCloud, KeyCloud);
            }
            else
            {
                CloudCalibrations = new ObservableCollection<SystemCalibration>();
            }

            return CloudCalibrations;
        }

        public void SaveLocally()
        {
            Save(fileNameCloud, CloudCalibrations, KeyCloud);
        }

        /// <summary>
        /// This will validate this device for this user.
        /// </summary>
        public SystemCalibration DeviceValidated(string deviceId, string userId)
        {
            // RowKey is the device id under the constant partition key, so InsertOrMerge keeps one
            // row per device. Validating a device twice leaves the second call's CalibrationTime
            // and UserId.
            SystemCalibration calibration = new SystemCalibration()
            {
                PartitionKey = PartitionKey,
                RowKey = deviceId,//dont have to be unique, but should be..
                CalibrationTime = DateTime.Now,
                UserId = userId
            };


            TableOperation insertOrMergeOperation = TableOperation.InsertOrMerge(calibration);

            TableResult result = _table.Execute(insertOrMergeOperation);

            return result.Result as SystemCalibration;
        }

        public SystemCalibration DeviceValidated(string Author)
        {
            throw new NotSupportedException();
        }

        public SystemCalibration CreateDevice(string deviceId)
        {
            // CalibrationTime is set ten years before the current UTC time, earlier than any time
            // DeviceValidated writes. For an existing device id, InsertOrMerge overwrites its time
            // and user with these values.
            SystemCalibration calibration = new SystemCalibration()
            {
                PartitionKey = PartitionKey,
                RowKey = deviceId,//dont have to be unique, but should be..
                CalibrationTime = DateTime.UtcNow.AddYears(-10),
                UserId = "Initilizes"
            };


            TableOperation insertOrMergeOperation = TableOperation.InsertOrMerge(calibration);
            TableResult result = _table.Execute(insertOrMergeOperation);

            return result.Result as SystemCalibration;
        }
    }
}
