/*
 * Keeps premeasured bolts in two local zip files and in two Azure tables, one table for active
 * bolts and one for archived bolts. GetKeysInExternalRepo lists the row keys of the active table,
 * GetBoltsFromExternal fetches the bolts for given keys, and PushToExternal uploads entities.
 * Bolts used in a group are moved by MoveUsedBoltIntoArchive to the archive table and to the local
 * archived list. The in-memory lists are loaded lazily by GetAllLocally and written back together
 * by SaveLocally, so the methods that work on them depend on GetAllLocally having run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Azure.Data.Tables;
using ElneRa.Core.Extensions;
using ElneRa.Core.Models;
using Newtonsoft.Json;
using TableQuery = Microsoft.Azure.Cosmos.Table.TableQuery;

namespace ElneRa.Core.Services
{
	public class PremeasureRepository : ZipConsumer, IPremeasureRepository
	{
		private readonly IAuditInfoService _auditInfoService;
		/// <summary>
		/// Active bolts, filled by GetAllLocally; MoveUsedBoltIntoArchive moves entries from here
		/// into _boltsArchived.
		/// </summary>
		private ObservableCollection<Bolt> _bolts;
		private ObservableCollection<Bolt> _boltsArchived;

		private readonly TableClient _tableClientPremeasurement;
		private readonly TableClient _tableClientPremeasurementArchive;
		/// <summary>
		/// Both local files are read and written with the same Key.
		/// </summary>
		private const string fileName = "premeasurements.zip";
		private const string fileNameArchived = "archivedpremeasurements.zip";
		private const string Key = "ZIP_KEY_PLACEHOLDER";
		private const string conString = "UseDevelopmentStorage=true";
		private const string conStringTest = "DefaultEndpointsProtocol=https;AccountName=STORAGE_ACCOUNT_TEST_PLACEHOLDER;AccountKey=STORAGE_ACCOUNT_TEST_KEY_PLACEHOLDER;EndpointSuffix=core.windows.net";
		/// <summary>
		/// Every entity is stored and deleted under this single partition value, and
		/// GetKeysInExternalRepo filters on it, so the row key, which is the bolt tag, is what
		/// identifies a bolt.
		/// </summary>
		public const string PartitionKey = "notused";

		public PremeasureRepository(IAuditInfoService auditInfoService)
		{
			_auditInfoService = auditInfoService;
			_bolts = new ObservableCollection<Bolt>();
			_boltsArchived = new ObservableCollection<Bolt>();
			// Both table clients connect with conString.
			_tableClientPremeasurement = new TableClient(conString, "premeasurement");
			_tableClientPremeasurementArchive = new TableClient(conString, "premeasurementarchive");
		}

		public IEnumerable<string> GetKeysInExternalRepo()
		{
			// The first call of a sync; a new storage account (or the local emulator) has no tables yet.
			_tableClientPremeasurement.CreateIfNotExists();
			_tableClientPremeasurementArchive.CreateIfNotExists();
			var tableEntities = _tableClientPremeasurement.Query<TableEntity>("PartitionKey eq 'notused'");
			// ToList runs the query at once, so callers get a snapshot of the keys rather than a
			// lazy query.
			return tableEntities.Select(qEntity => qEntity.RowKey).ToList();
		}

		public IEnumerable<Bolt> GetBoltsFromExternal(IEnumerable<string> keys)
		{
			// Keys are queried in groups of 50 to keep each filter bounded. For keys a, b and c,
			// the filter becomes the equality for a or'ed with the one for b, then that result
			// or'ed with the one for c.
			var batches = keys.Batch(50);

			var boltList = new List<Bolt>();

			foreach (IEnumerable<string> batch in batches)
			{
				string filterString = string.Empty;
				var counter = 0;
				foreach (string r in batch)
				{
					counter++;
					if (counter == 1)
					{
						filterString = TableQuery.GenerateFilterCondition("RowKey", "eq", r);
					}
					else
					{
						filterString = TableQuery.CombineFilters(filterString, "or", TableQuery.GenerateFilterCondition("RowKey", "eq", r));
					}
				}

				// fetching all the bolts we need.
				var tableEntities = _tableClientPremeasurement.Query<TableEntity>(filterString);
				// Each row's BoltData column holds one bolt as JSON. Keys with no matching row are
				// simply absent, so the result can hold fewer bolts than keys.
				boltList.AddRange(tableEntities.Select(qEntity => JsonConvert.DeserializeObject<Bolt>((string)qEntity["BoltData"])).ToList());
			}

			return boltList;
		}

		public void UndoUsedBolt(string selectedBoltTag)
		{
			// SingleOrDefault throws if two local bolts share the tag, and an unknown tag does
			// nothing. The file is saved even when the flag was already false.
			var bolt = GetAllLocally().SingleOrDefault(b => b.Tag == selectedBoltTag);
			if (bolt != null)
			{
				if (bolt.UsedInGroup) bolt.UsedInGroup = false;
				SaveLocally();
			}
		}

		/// <summary>
		/// Each bolt is handled on its own: a failure is logged and the loop goes on. The steps run
		/// as archive add, active delete, local move and save, and the archived flag records
		/// whether the first step succeeded, so the catch knows whether to remove the archive copy.
		/// </summary>
		public void MoveUsedBoltIntoArchive(List<Bolt> locallyUsedInGroup)
		{
			foreach (var bolt in locallyUsedInGroup)
			{
				var archived = false;
				try
				{
					// Add it to the archive
					_tableClientPremeasurementArchive.AddEntity(new PremeasureArchiveEntity(_auditInfoService.AuditString, bolt));
					archived = true;

					// Remove it from the premeasurement table
					_tableClientPremeasurement.DeleteEntity(PartitionKey, bolt.Tag);

					// Move it in repository service
					var thisBolt = _bolts.Single(b => b.Tag == bolt.Tag);
					// The bolt is found in _bolts by tag with Single, which throws unless exactly
					// one local bolt has that tag, so GetAllLocally must have loaded the list. The
					// local instance is the one moved, not the argument.
					_bolts.Remove(thisBolt);
					_boltsArchived.Add(thisBolt);
					SaveLocally();
				}
				catch (Exception e)
				{
					Logger.Log("Trying to add " + bolt.Tag + " to archive", e);
					// Take it out of the archive again, so the next sync archives it anew
					if (archived) _tableClientPremeasurementArchive.DeleteEntity(PartitionKey, bolt.Tag);
				}
			}
		}

		/// <summary>
		/// Returns the cached list if it holds any bolts; otherwise it reads both files, or starts
		/// an empty list when a file is missing. Because the test is on the count, an empty active
		/// list re-reads the disk on every call, which also replaces the in-memory archived list.
		/// </summary>
		public ObservableCollection<Bolt> GetAllLocally()
		{
			if (_bolts.Count > 0) return _bolts;
			if (new System.IO.FileInfo(DefaultPath(fileName)).Exists)
			{
				_bolts = GetZippedObject<ObservableCollection<Bolt>>(fileName, Key);
			}
			else
			{
				_bolts = new ObservableCollection<Bolt>();
			}

			if (new System.IO.FileInfo(DefaultPath(fileNameArchived)).Exists)
			{
				_boltsArchived = GetZippedObject<ObservableCollection<Bolt>>(fileNameArchived, Key);
			}
			else
			{
				_boltsArchived = new ObservableCollection<Bolt>();
			}

			return _bolts;
		}

		public void SaveLocally()
		{
			Save(fileName, _bolts, Key);
			Save(fileNameArchived, _boltsArchived, Key);
		}

		/// <summary>
		/// Each entity is added separately, so one failure does not stop the rest. The returned
		/// list holds one readable message per failed row key and is empty when every add succeeds.
		/// </summary>
		public IReadOnlyCollection<string> PushToExternal(IEnumerable<PremeasurementEntity> premeasurementEntities)
		{
			var errorsOccurred = new List<string>();

			foreach (var premeasurementEntity in premeasurementEntities)
			{
				try
				{
					_tableClientPremeasurement.AddEntity(premeasurementEntity);
				}
				catch (Exception e)
				{
					Logger.Log("Trying to add " + premeasurementEntity.RowKey, e);
					errorsOccurred.Add("When trying to upload to repository we got an error with " + premeasurementEntity.RowKey + ", " + e.Message);
				}
			}

			return errorsOccurred;
		}
	}
}
