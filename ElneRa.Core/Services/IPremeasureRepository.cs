/*
 * Declares storage for premeasured bolts, held locally as an observable collection and exchanged
 * with an external repository by key, plus undoing a used bolt and archiving used bolts.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ElneRa.Core.Models;

namespace ElneRa.Core.Services
{
    public interface IPremeasureRepository
    {
        ObservableCollection<Bolt> GetAllLocally();
        IEnumerable<string> GetKeysInExternalRepo();
        void SaveLocally();
        IReadOnlyCollection<string> PushToExternal(IEnumerable<PremeasurementEntity> bolts);
        IEnumerable<Bolt> GetBoltsFromExternal(IEnumerable<string> keys);
        void UndoUsedBolt(string selectedBoltTag);
        void MoveUsedBoltIntoArchive(List<Bolt> locallyUsedInGroup);
    }
}
