/*
 * Holds the project list in memory and stores it as one zip file. GetAll loads the list lazily and
 * returns the collection instance that later callers share. AddProject and RemoveProject change
 * only memory, so Save must run before changes reach the file.
 */
using System.Collections.ObjectModel;
using System.IO;
using ElneRa.Core.Models;
using ElneRa.Core.Repositories;
using Newtonsoft.Json;

namespace ElneRa.Core.Services
{
	public class ProjectsRepository : ZipConsumer, IProjectsRepository
	{
		private ObservableCollection<Project> _projects;
		private const string fileName = "bc.zip";
		private const string Key = "ZIP_KEY_PLACEHOLDER";

		public ProjectsRepository()
		{
			_projects = new ObservableCollection<Project>();
		}

		public ObservableCollection<Project> GetAll()
		{
			// An empty list counts as not loaded, so while there are no projects the file is
			// checked again on each call.
			if (_projects.Count > 0) return _projects;

			if (new System.IO.FileInfo(DefaultPath(fileName)).Exists)
			{
				_projects = GetZippedObject<ObservableCollection<Project>>(fileName, Key);
			}
			else
			{
				_projects = new ObservableCollection<Project>();
			}

			// Runs only when the list is read from the file or created, not when the cached list
			// is returned.
			foreach (Project project in _projects)
			{
				foreach (ProjectGroup group in project.MaingroupDescendants)
				{
					@group.Selected = false;
					@group.ShowChildren = false;
				}
			}

			// These must be false on load.

			return _projects;
		}

		public void Save()
		{
			Save(fileName, _projects, Key);
		}

		public void AddProject(Project thisProject)
		{
			_projects.Add(thisProject);
		}

		public void RemoveProject(Project thisProject)
		{
			_projects.Remove(thisProject);
		}
	}
}
