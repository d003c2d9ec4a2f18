/*
 * Storage contract returning all projects as an observable collection, plus a save.
 */
using ElneRa.Core.Models;
using System.Collections.ObjectModel;

namespace ElneRa.Core.Repositories
{
    public interface IProjectsRepository
    {
        ObservableCollection<Project> GetAll();
        void Save();
    }
}
