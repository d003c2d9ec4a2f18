/*
 * Turns a parsed SM2 group, received as the navigation payload, into either a new project or an
 * import into an existing one. OnNavigatedTo stores the group in ImportedGroup and resets the
 * view, and every command reads it afterwards. Adding a new project builds a project with one
 * top-level group, parses the bolts into it, saves all projects and opens BoltsView with those
 * bolts. Choosing an existing project fills the list, then ContinueToProjectCommand opens
 * ProjectView with the selected project and the group attached, and the import happens there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ElneRa.Core;
using ElneRa.Core.Models;
using ElneRa.Core.Models.SM2;
using ElneRa.Core.Services;
using Prism.Commands;
using Prism.Modularity;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace ElneRa.Projects.ViewModels
{
	public class ImportSm2ViewModel : ViewModelBase
	{
		private readonly IApplicationCommands applicationCommands;
		private IProjectsService _projectsService;
		private string _title;
		private bool _addingToExisting;
		private ObservableCollection<Project> _projects;
		private Project _SelectedProject;

		public string Title
		{
			get => this._title;
			set => SetProperty(ref this._title, value);
		}

		public bool AddingToExisting
		{
			get => this._addingToExisting;
			set => SetProperty(ref this._addingToExisting, value);
		}

		public ObservableCollection<Project> Projects
		{
			get => this._projects;
			set => SetProperty(ref this._projects, value);
		}

		public Project SelectedProject
		{
			get => this._SelectedProject;
			set => SetProperty(ref this._SelectedProject, value);
		}

		/// <summary>
		/// Set only in OnNavigatedTo, so the commands rely on a navigation having happened first.
		/// </summary>
		public Group ImportedGroup { get; set; }

		public ImportSm2ViewModel(IApplicationCommands applicationCommands, IProjectsService projectsService) :
			base(applicationCommands)
		{
			this.applicationCommands = applicationCommands;
			this._projectsService = projectsService;
		}

		/// <summary>
		/// Each read of a command property builds a new DelegateCommand bound to the handler below.
		/// </summary>
		public DelegateCommand CancelCommand
		{
			get { return new DelegateCommand(RaiseCancelCommand); }
		}
		public DelegateCommand AddNewProjectCommand
		{
			get { return new DelegateCommand(RaiseAddNewProjectCommand); }
		}
		public DelegateCommand ContinueToProjectCommand
		{
			get { return new DelegateCommand(RaiseContinueToProjectCommand); }
		}
		public DelegateCommand AddToExistingProjectCommand
		{
			get { return new DelegateCommand(RaiseAddToExistingProjectCommand); }
		}


		private void RaiseContinueToProjectCommand()
		{
			// ImportGroup is the link to ProjectViewModel, which enters import mode when this
			// property arrives non-null.
			var payload = new ProjectViewNavigationContainer(SelectedProject, false, "ProjectsView")
			{ImportGroup = ImportedGroup};
			ApplicationCommands.PopUpCommand.Execute(new Tuple<string, INavigationPayload>("ProjectView",payload));
		}

		private void RaiseAddToExistingProjectCommand()
		{
			AddingToExisting = true;
			// The project list is only loaded when the user takes the existing-project route.
			Projects = _projectsService.Projects;
		}

		private void RaiseAddNewProjectCommand()
		{
			// The new project takes the imported group's nameLog as its name and gets a fresh id.
			var newProject = new Project(ImportedGroup.nameLog)
			{
				Id = Guid.NewGuid()
			};

			newProject.Saved = true;

			var newHierarchyGroup = new ProjectGroup
			{
				LevelName = "Level 1",
				SaveComment = "Imported group",
				Id = Guid.NewGuid(),
				ProjectReference = newProject.Id,
				Sm2Import = true
			};
			newHierarchyGroup.UpdateModifiedDate();

			newProject.MainGroups.Add(newHierarchyGroup);

			// Both ids are passed so the parsed bolts belong to the group and project just built.
			IEnumerable<Bolt> importedBolts = ImportedGroup.Parse(newHierarchyGroup.Id, newProject.Id);
			var boltContainer = new BoltViewContainer()
			{
				ProjectGroup = newHierarchyGroup,
                AddMultiple = false,
                ReturnIsPopUp = false,
                SM2ImportBolts  = importedBolts
            };
			// The project is added and saved before BoltsView opens, while the bolts travel only
			// inside the container.
			_projectsService.Projects.Add(newProject);
			_projectsService.SaveAll();

			ApplicationCommands.PopUpCommand.Execute(new Tuple<string, INavigationPayload>("BoltsView",boltContainer));
		}

		private void RaiseCancelCommand()
		{
            SelectedProject = null;
			this.AddingToExisting = false;
            applicationCommands.NavigateCommand.Execute("ProjectsView");
		}



		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);
			ImportedGroup = navigationContext.Parameters[NavigationParameterNames.Payload] as Group;

			Title = ImportedGroup.nameLog;

			// Resetting here makes each visit start at the choice between a new and an existing
			// project.
			AddingToExisting = false;
		}
	}
}
