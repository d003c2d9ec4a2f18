/*
 * Gives callers one shared project list and lookups over it. The list is the collection returned
 * by the repository's GetAll, so projects added here are the ones SaveAll writes. Lookups walk
 * each project's MaingroupDescendants, which lets them reach groups and bolts below the top level.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ElneRa.Core.Models;
using ElneRa.Core.Repositories;
using Prism.Mvvm;

namespace ElneRa.Core.Services
{
	public class ProjectsService : BindableBase, IProjectsService
	{
		private readonly IProjectsRepository _projectsRepository;
		private ObservableCollection<Project> _projectCollection;
		public ObservableCollection<Project> Projects
		{
			get => _projectCollection;
			set => SetProperty(ref _projectCollection, value);
		}

		/// <summary>
		/// Evaluated lazily on each enumeration, so it reflects the projects as they are at that
		/// moment.
		/// </summary>
		public System.Collections.Generic.IEnumerable<Bolt> AllBolts
		{
			get
			{
				return Projects
					.SelectMany(p => p.MaingroupDescendants
						.SelectMany(m => m.Bolts));
			}
		}

		public ProjectGroup GetProjectGroupFromReference(Guid? id)
		{
			if (!id.HasValue) return null;
			var allMainGroupDescendants = Projects.SelectMany(p => p.MaingroupDescendants);
			return allMainGroupDescendants.FirstOrDefault(g => g.Id == id);
		}

		public Project GetProjectFromId(Guid id)
		{
			// SingleOrDefault throws if two projects share an Id; LegacyImportService checks Ids
			// before it adds a project.
			return Projects.SingleOrDefault(p => p.Id == id);
		}

		public Bolt GetBoltFromTagId(string codeForMeasurement)
		{
			// Throws if two bolts in any project share the tag; returns null if none has it.
			return AllBolts.SingleOrDefault(b => b.Tag == codeForMeasurement);
		}

		public void SaveAll()
		{
			_projectsRepository.Save();
		}

		public ProjectGroup GetProjectGroupContainingTag(string code)
		{
			// For each project, finds the single group holding a bolt with the tag, then requires
			// only one such project. A tag in two groups throws, and a tag in none returns null.
			return Projects.Select(p => p.MaingroupDescendants.SingleOrDefault(g => g.Bolts.Any(b => b.Tag == code))).Where(f => f != null).SingleOrDefault();
		}

		/// <summary>
		/// Projects is still null at this point, so construction always loads the list from the
		/// repository.
		/// </summary>
		public ProjectsService(IProjectsRepository projectsRepository)
		{
			_projectsRepository = projectsRepository;

			// Load projects if it is not loaded
			if (Projects == null) LoadProjects();
		}

		private void LoadProjects()
		{
			Projects = _projectsRepository.GetAll();
		}


	}
}
