/*
 * Keeps two rod lists: local rods saved in rods.zip, and rods read from the Rods table and
 * mirrored into rodsCloud.zip. Local reads return the in-memory list when it has items and
 * otherwise load the zip file. GetRodsFromExternal refreshes the cloud list and its file. Table
 * writes go through Rod.Parse and InsertOrMerge, keyed by serial number under a constant partition
 * key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using ElneRa.Core.Models;
using ElneRa.Core.Models.Calibration;
using ElneRa.Core.Services;
using Microsoft.Azure.Cosmos.Table;
namespace ElneRa.Core.Repositories
{
    public class RodRepository : ZipConsumer, IRodRepository
    {
        private ObservableCollection<Rod> _rods;
        private ObservableCollection<Rod> _cloudRods;
        /// <summary>
        /// Every row uses this partition key, so RowKey, the serial number, alone identifies a rod;
        /// two rods with the same serial number share one row.
        /// </summary>
        public const string PartitionKey = "notused";
        private const string tableName = "Rods";
        private CloudStorageAccount storageAccount;
        private readonly CloudTableClient _cloudTableClient;
        private readonly CloudTable _table;

        /// <summary>
        /// CloudStorageAccount.Parse throws on a malformed connection string. GetTableReference
        /// only builds a reference and sends no request, so construction needs no connection.
        /// </summary>
        public RodRepository()
        {
            _rods = new ObservableCollection<Rod>();
            _cloudRods = new ObservableCollection<Rod>();
            storageAccount = CloudStorageAccount.Parse(conString);

            // Create the table client.
            _cloudTableClient = storageAccount.CreateCloudTableClient(new TableClientConfiguration());

            _table = _cloudTableClient.GetTableReference(tableName);
        }

        /// <summary>
        /// Get all locally
        /// </summary>
        /// <returns>All rods</returns>
        public ObservableCollection<Rod> GetAllLocally()
        {
            // Only a non-empty list counts as loaded. An empty list sends each call back to disk,
            // and a missing file gives a new empty list.
            if (_rods.Count > 0) return _rods;

            var fileinfo = new FileInfo(DefaultPath(fileName));
            if (fileinfo.Exists)
            {
                // This replaces the collection instance, so callers holding the earlier collection
                // keep that old one.
                _rods = GetZippedObject<ObservableCollection<Rod>>(fileName, Key);
            }
            else
            {
                _rods = new ObservableCollection<Rod>();
            }

            return _rods;
        }

        public void SaveLocally()
        {
            Save(fileName, _rods, Key);
        }



        private const string fileName = @"rods.zip";
        private const string Key = @"<zip-password>";


        private const string conString = @"UseDevelopmentStorage=true";

        #region External

        /// <summary>
        /// The cloud list is cleared, then each row is converted with CloudRod.Parse and added.
        /// The list is then written to rodsCloud.zip.
        /// </summary>
        public ObservableCollection<Rod> GetRodsFromExternal()
        {
            TableQuery<CloudRod> query = new TableQuery<CloudRod>();

            // An empty TableQuery returns every row in the table, and ToList reads all result
            // pages before the list is touched.
            var rods = _table.ExecuteQuery(query).ToList();

            // Clear and Add keep the same collection instance, so views bound to it see the
            // refresh. A failing query throws before the list is cleared.
            _cloudRods.Clear();
            foreach (var cloudRod in rods)
            {
                _cloudRods.Add(cloudRod.Parse());
            }
            SaveCloudLocally();
            return _cloudRods;
        }

        public IReadOnlyCollection<string> PushToExternal(IEnumerable<PremeasurementEntity> bolts)
        {
            throw new NotSupportedException();
        }



        #endregion


        #region Cloud
        private const string fileNameCloud = @"rodsCloud.zip";
        private const string KeyCloud = @"<zip-password>";

        /// <summary>
        /// Get all locally
        /// </summary>
        /// <returns>All rods</returns>
        public ObservableCollection<Rod> GetCloudRodsAllLocally()
        {
            if (_cloudRods.Count > 0) return _cloudRods;

            var fileinfo = new FileInfo(DefaultPath(fileNameCloud));
            if (fileinfo.Exists)
            {
                _cloudRods = GetZippedObject<ObservableCollection<Rod>>(fileNameCloud, KeyCloud);
            }
            else
            {
                _cloudRods = new ObservableCollection<Rod>();
            }

            return _cloudRods;
        }

        public void SaveCloudLocally()
        {
            Save(fileNameCloud, _cloudRods, KeyCloud);
        }

        public void AddRodToCloud(Rod rod)
        {
            // If a row with this serial number exists, InsertOrMerge overwrites the properties
            // sent and keeps the others; otherwise it inserts a new row. Neither _cloudRods nor
            // rodsCloud.zip changes here.
            CloudRod cloudRod = rod.Parse(PartitionKey);

            // Create the InsertOrMerge table operation
            TableOperation insertOrMergeOperation = TableOperation.InsertOrMerge(cloudRod);

            // Execute the operation.
            TableResult result = _table.Execute(insertOrMergeOperation);
            var savedRod = (result.Result as CloudRod).Parse();
        }
        #endregion


        public IEnumerable<string> GetKeysInExternalRepo()
        {
            throw new NotSupportedException();
        }

        public void UpdateCloudRods(List<Rod> rods)
        {
            // Only rods flagged WasChanged are sent, one request each. The flag stays set, so a
            // second call sends them again. An empty list sends nothing.
            var rodsToChange = rods.Where(x => x.WasChanged);
            foreach (var rod in rodsToChange)
            {
                // Create the InsertOrMerge table operation
                TableOperation insertOrMergeOperation = TableOperation.InsertOrMerge(rod.Parse(PartitionKey));

                // Execute the operation.
                TableResult result = _table.Execute(insertOrMergeOperation);
                var savedRod = (result.Result as CloudRod).Parse();
            }
        }
    }
}
