/*
 * A contract for rod data kept in several places: read from an external source, a local copy of
 * cloud rods, and a local store, each with its own save or update call. It can also add a rod to
 * the cloud and push bolts outward.
 */
namespace ElneRa.Core.Repositories
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using ElneRa.Core.Models;
    using ElneRa.Core.Models.Calibration;

public interface IRodRepository
    {
        ObservableCollection<Rod> GetRodsFromExternal();
        ObservableCollection<Rod> GetCloudRodsAllLocally();
        void SaveCloudLocally();

        ObservableCollection<Rod> GetAllLocally();
        void SaveLocally();

        void UpdateCloudRods(List<Rod> rods);

        void AddRodToCloud(Rod rod);

        IEnumerable<string> GetKeysInExternalRepo();

        /// <summary>
        /// Takes premeasurement entities and returns a read-only collection of strings.
        /// </summary>
        IReadOnlyCollection<string> PushToExternal(IEnumerable<PremeasurementEntity> bolts);
    }
}
