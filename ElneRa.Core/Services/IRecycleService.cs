/*
 * A contract that recycles a trash object of any type, then saves.
 */
namespace ElneRa.Core.Services
{
    using Models.Calibration;

public interface IRecycleService
    {
        void Recycle<T>(T trashObject);
        void Save();
    }

}
