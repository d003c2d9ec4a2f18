/*
 * Edits the group hierarchy of one project, loaded from a ProjectViewNavigationContainer on
 * navigation, and keeps the view flags that show or hide the add-group controls. Navigation takes
 * a JSON snapshot of MainGroups, and Cancel compares against it. If an SM2 group came with the
 * payload, import mode is on, and the next group added through an aggregator event gets its bolts
 * parsed and handed to BoltsView. Other events select, deselect and delete groups or start a
 * camera capture that saves a JPEG next to the application and records its path on the group.
 * After each navigation a thread-pool task pulls documentation image URLs from the API for all
 * descendant groups.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Commands;
using ElneRa.Core;
using ElneRa.Core.Extensions;
using ElneRa.Core.Services;
using ElneRa.Core.Models;
using ElneRa.Core.Models.SM2;
using ElneRa.Core.Events;
using ElneRa.Projects.Events;
using Prism.Events;
using Newtonsoft.Json;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Windows.Media.Imaging;
using AForge.Imaging.Filters;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.IO;

namespace ElneRa.Projects.ViewModels
{
    public class ProjectViewModel : ViewModelBase
    {
        private readonly IProjectsService _projectsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogService _dialogService;
        private readonly IApiService _apiService;
        private readonly ICameraService _cameraService;
		/// <summary>
		/// The group waiting for a captured image: set by AddImageHandler and read by StopCapture.
		/// </summary>
		private ProjectGroup _captureProjectGroup;
        /// <summary>
        /// Non-null after navigation turns on SM2Importing. SoftExit clears it.
        /// </summary>
        public Group ImportGroup { get; set; }
        /// <summary>
        /// View that Exit navigates back to, taken from the navigation container.
        /// </summary>
        public string ReturnView { get; set; }

        private bool _canEdit;
        /// <summary>
        /// JSON snapshot of MainGroups taken on navigation and on save. Cancel compares against it
        /// to decide whether to ask before leaving.
        /// </summary>
        private string OldGroupsSerialized { get; set; }
        public bool CanEdit
		{
			get => _canEdit;
			set => SetProperty( ref _canEdit, value);
		}

		private ProjectGroup _newGroup;
		public ProjectGroup NewGroup
		{
			get => _newGroup;
			set => SetProperty(ref _newGroup, value);
		}

		private Project _thisProject;
		public Project ThisProject
		{
			get => _thisProject;
			set => SetProperty(ref _thisProject, value);
		}

		private bool _AddingNewGroup;
		public bool AddingNewGroup
		{
			get => _AddingNewGroup;
			set => SetProperty(ref _AddingNewGroup,value);
		}

		private bool _AddingNewSubGroup;
		public bool AddingNewSubGroup
		{
			get => _AddingNewSubGroup;
			set => SetProperty(ref _AddingNewSubGroup,value);
		}

		private bool _ShowAddingNewProjectMainGroupButton;
		public bool ShowAddingNewProjectMainGroupButton
		{
			get => _ShowAddingNewProjectMainGroupButton;
			set => SetProperty(ref _ShowAddingNewProjectMainGroupButton,value);
		}

		private bool _sM2Importing;
		public bool SM2Importing
		{
			get => _sM2Importing;
			set => SetProperty(ref _sM2Importing, value);
		}

		private BitmapImage _videoFrame;
		public BitmapImage VideoFrame
		{
			get => _videoFrame;
			set => SetProperty(ref _videoFrame, value);
		}

		private bool _DoingCapture;
		public bool DoingCapture { get => _DoingCapture; set => SetProperty(ref _DoingCapture, value); }

		public DelegateCommand CancelNewProjectCommand
		{
			get { return new DelegateCommand(RaiseCancelNewProjectCommand);}
		}

		public DelegateCommand SaveProjectCommand
		{
			get {return new DelegateCommand(RaiseSaveProjectCommand);}
		}

		public DelegateCommand AddNewMainGroup
		{
			get { return new DelegateCommand(RaiseNewMainGroupCommand);}
		}

		public DelegateCommand ImportSM2IntoNewMainGroup
		{
			get { return new DelegateCommand(RaiseImportSM2IntoNewMainGroup); }
		}

		public DelegateCommand Capture
		{
			get { return new DelegateCommand(RaiseCapture); }
		}

		public ProjectViewModel(IApplicationCommands applicationCommands,
			IProjectsService projectsService,
			IEventAggregator eventAggregator,
			IDialogService dialogService,
			IApiService apiService,
            ICameraService cameraService) : base(applicationCommands)
		{
			_projectsService = projectsService;
			_eventAggregator = eventAggregator;
			_dialogService = dialogService;
			_apiService = apiService;
			_cameraService = cameraService;

			// A placeholder so bindings and handlers see a non-null project before the first
			// navigation.
			ThisProject = new Project(string.Empty);

			// Handlers are subscribed once in the constructor and react to events published by the
			// group views.
			_eventAggregator.GetEvent<NewMainGroupAddedEvent>().Subscribe(NewMainGroupAddedEventHandler);
			_eventAggregator.GetEvent<ImportIntoGroupEvent>().Subscribe(ImportIntoGroupEventHandler);
			_eventAggregator.GetEvent<DeleteGroupEvent>().Subscribe(DeleteGroupEventHandler);
			_eventAggregator.GetEvent<NewGroupAddedEvent>().Subscribe(NewGroupAddedEventHandler);
			_eventAggregator.GetEvent<ProjectMainGroupSelectedEvent>().Subscribe(SubGroupSelectedEventHandler);
			_eventAggregator.GetEvent<ProjectMainGroupDeSelectedEvent>().Subscribe(SubGroupDeSelectedEventHandler);
			_eventAggregator.GetEvent<AddImageEvent>().Subscribe(AddImageHandler);

			ShowAddingNewProjectMainGroupButton = true;
		}

		private void ShowImage(BitmapImage bi)
		{
			VideoFrame = bi;
		}

		private void SubGroupSelectedEventHandler(ProjectGroup projectGroup)
		{
			projectGroup.AddingNewSubGroup = true;
			projectGroup.ShowChildren = true;
			ShowAddingNewProjectMainGroupButton = false;
			AddingNewSubGroup=true;
		}

		private void SubGroupDeSelectedEventHandler(ProjectGroup projectGroup)
		{
			projectGroup.AddingNewSubGroup = false;
			projectGroup.ShowChildren = false;
            // GetValueOrDefault turns a null parent into Guid.Empty, so a group with no parent or
            // an empty parent restores the add-main-group button.
            if (projectGroup.ParentReference.GetValueOrDefault() == Guid.Empty)
            {
                ShowAddingNewProjectMainGroupButton = true;
            }
        }

        public void AddImageHandler(ProjectGroup projectGroup)
        {
			_captureProjectGroup = projectGroup;
			// Registers ShowImage and StopCapture with the camera service before starting it. The
			// target group is stored first so StopCapture knows where the image belongs.
			_cameraService.SetupVideoAndCapture(ShowImage, StopCapture, (bitmap) => { }, null, false);
			_cameraService.Start();
			DoingCapture = true;
		}

		private void RaiseCapture()
		{
			// This only stops the camera. Saving the frame happens in StopCapture.
			DoingCapture = false;
			_cameraService.Stop();
		}

		private void StopCapture()
		{
			Console.Beep();
			// Ended before the first frame arrived: there is nothing to save.
			if (VideoFrame == null) { DoingCapture = false; return; }
			JpegBitmapEncoder encoder = new JpegBitmapEncoder();
			// Encodes whatever frame VideoFrame holds at this moment.
			encoder.Frames.Add(BitmapFrame.Create(VideoFrame));
			var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory +@"\ImageForUpload\" );
			if(!dir.Exists)
			{
				dir.Create();
			}

			// The name is project id, then group id, then the "s" timestamp, joined by tildes. The
			// timestamp loses its colons, so a time of 15:30:45 becomes 153045, because colons are
			// not allowed in Windows file names.
			var fileName = $@"{dir.FullName}{_captureProjectGroup.ProjectReference}~{_captureProjectGroup.Id}~{DateTimeOffset.Now.ToString("s").Replace(":", "")}.jpg";
			using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
			{
				encoder.Save(fs);
			}
			// The local path is stored alongside URLs from the API, and
			// ExamineDocumentationOnGroups compares the two kinds with Except.
			_captureProjectGroup.DocumentationImages.Add(fileName);
			VideoFrame = null;
			DoingCapture = false;
		}

		private void ImportIntoGroupEventHandler(ProjectGroup projectGroup)
		{
			ImportIntoGroup(projectGroup);
		}

		private void DeleteGroupEventHandler(ProjectGroup projectGroup)
		{
			// The parent is looked up among all descendants by id. A top-level group has no match,
			// so it is removed from MainGroups.
			var parentGroup = ThisProject.MaingroupDescendants.SingleOrDefault(g => g.Id == projectGroup.ParentReference);
			(parentGroup?.Children ?? ThisProject.MainGroups).Remove(projectGroup);
			// After raising the version and saving, ProjectView reopens with the same project,
			// which reruns OnNavigatedTo and retakes the snapshot.
			ThisProject.Version++;
			_projectsService.SaveAll();
			var container = new ProjectViewNavigationContainer(ThisProject,true,"ProjectsView");
			ApplicationCommands.PopUpCommand.Execute(new Tuple<string,INavigationPayload>("ProjectView",container));
		}

		private void NewGroupAddedEventHandler(ProjectGroup projectGroup)
		{
			ImportIntoGroup(projectGroup);
		}

		/// <summary>
		/// Shared by the import and new-subgroup events. Saved is cleared in both cases but set
		/// again only when an import runs. Clearing SM2Importing limits the import to the first
		/// group added after navigation.
		/// </summary>
		private void ImportIntoGroup(ProjectGroup projectGroup)
		{
			ThisProject.Saved = false;
			if(ImportGroup != default && SM2Importing)
			{
				projectGroup.Sm2Import = true;
				IEnumerable<Bolt> importedBolts = ImportGroup.Parse(projectGroup.Id, ThisProject.Id); 
				SM2Importing = false;
				var boltContainer = new BoltViewContainer()
				{
					ProjectGroup = projectGroup,
					AddMultiple = false,
					ReturnIsPopUp = false,
					SM2ImportBolts = importedBolts
				};
				projectGroup.Sm2Import = true;
				ThisProject.Saved = true;
				ApplicationCommands.PopUpCommand.Execute(new Tuple<string, INavigationPayload>("BoltsView",boltContainer));
			}
		}

		private void NewMainGroupAddedEventHandler(ProjectGroup projectGroup)
		{
			ThisProject.Saved = false;
			// A clone is added rather than the event's instance, so the entry in MainGroups is
			// found again by id below.
			ThisProject.MainGroups.Add(projectGroup.Clone());
			if (ImportGroup != default && SM2Importing)
			{
				IEnumerable<Bolt> importedBolts = ImportGroup.Parse(NewGroup.Id, ThisProject.Id);
				SM2Importing = false;
				// The flag is set on the instance held in MainGroups, which is the one passed on
				// to BoltsView.
				var addedProjectGroup = ThisProject.MainGroups.Single(pg => pg.Id == projectGroup.Id);
				addedProjectGroup.Sm2Import = true;

				var boltContainer = new BoltViewContainer()
				{
					ProjectGroup = addedProjectGroup,
					AddMultiple = false,
					ReturnIsPopUp = false,
					SM2ImportBolts = importedBolts
				};
				ThisProject.Saved = true;
				ApplicationCommands.PopUpCommand.Execute(new Tuple<string, INavigationPayload>("BoltsView",boltContainer));
			}
			NewGroup = null;
			AddingNewGroup = false;
			ShowAddingNewProjectMainGroupButton = true;
		}

		private void RaiseNewMainGroupCommand()
		{
			AddingNewGroup = true;
			ShowAddingNewProjectMainGroupButton = false;
			// The new group's index is one past the count: with three main groups it gets 4.
			var index = ThisProject.MainGroups.Count + 1;
			NewGroup = new ProjectGroup(ThisProject.Id, null, index );
		}


		/// <summary>
		/// Prepares a pending group like RaiseNewMainGroupCommand. Import mode itself comes from
		/// SM2Importing, set on navigation.
		/// </summary>
		private void RaiseImportSM2IntoNewMainGroup()
		{
			AddingNewGroup = true;
			ShowAddingNewProjectMainGroupButton = false;

			var index = ThisProject.MainGroups.Count + 1;
			NewGroup = new ProjectGroup(ThisProject.Id, null, index );
		}

		private void RaiseSaveProjectCommand()
		{
			ThisProject.Saved = true;
			// A new project is added to the service list and saved. An existing one gets its
			// version raised, is saved, and is confirmed by a dialog.
			if( !_projectsService.Projects.Any(p => p.Id ==  ThisProject.Id) )
			{
				_projectsService.Projects.Add(ThisProject);
				_projectsService.SaveAll();
			}
			else
			{
				ThisProject.Version++;
				_projectsService.SaveAll();
                DialogParameters parameters = new DialogParameters
                {
                    { "Text", "Saved" }
                };
                _dialogService.ShowDialog("InfoDialog", parameters, null);
			}
			// Closing after a save does not ask again.
			OldGroupsSerialized = JsonConvert.SerializeObject(ThisProject.MainGroups);
			SoftExit();
        }

		private void RaiseCancelNewProjectCommand()
		{
			if(ThisProject == null) Exit();

			// Changes are detected by comparing the two JSON texts as strings. A null snapshot
			// skips the dialog.
			var mainGroups = JsonConvert.SerializeObject(ThisProject.MainGroups);

			if(OldGroupsSerialized != null &&  !OldGroupsSerialized.Equals(mainGroups)) {
                DialogParameters parameters = new DialogParameters
                {
                    { "title", "Exit Payload" }
                };
                // ExitCallback leaves only on OK, so any other answer keeps the user in the view.
                _dialogService.ShowDialog("ExitProject", parameters, ExitCallback);
            }
			else
			{
				Exit();
			}			
		}

		private void ExitCallback(IDialogResult obj)
		{
			if (obj.Result == ButtonResult.OK)
			{
				Exit();
			}
		}

		/// <summary>
		/// Clears the selection and editing flags on every descendant group and resets the import
		/// state, but keeps ThisProject loaded. Exit does the same, then replaces the project and
		/// navigates away.
		/// </summary>
		private void SoftExit()
		{
			foreach (var item in ThisProject.MaingroupDescendants)
			{
				item.Selected = false;
				item.AddingNewSubGroup = false;
				item.ShowChildren = false;
				item.NewGroup = null;
			}
			ShowAddingNewProjectMainGroupButton = true;
			NewGroup = null;
			AddingNewGroup = false;
            ImportGroup = null;
			SM2Importing = false;
		}

		private void Exit()
		{
            SoftExit();
			ThisProject = new Project("");
			ApplicationCommands.NavigateCommand.Execute(ReturnView);
		}

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

			var container = navigationContext.Parameters[NavigationParameterNames.Payload] as ProjectViewNavigationContainer;

			if (container != null && container.Project != null)
			{

				ThisProject = container.Project;
				ReturnView = container.ReturnView;
				CanEdit = container.CanEdit;
                ImportGroup = container.ImportGroup;
			}

			// When the payload lacks a project, ThisProject keeps its previous value and the
			// snapshot is taken of that.
			OldGroupsSerialized = ThisProject == null ? string.Empty : JsonConvert.SerializeObject(ThisProject.MainGroups);

			// Import mode forces editing on and hides the main-group button until a group is
			// added.
			if(ImportGroup != null)
			{
				SM2Importing = true;
				CanEdit = true;
                ShowAddingNewProjectMainGroupButton = false;
			}

            // Runs on the thread pool so navigation does not wait for the network.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ExamineDocumentationOnGroups));
		}

        private void ExamineDocumentationOnGroups(object state)
        {
            // Nothing is fetched unless the connectivity check passes.
            if (ConnectivityService.DoWeHaveInternetConnection(1000) )
            {
                // Groups are handled in parallel. A failing group is logged inside the lambda, so
                // the other groups still run.
                Parallel.ForEach(ThisProject.MaingroupDescendants, group =>
                {
                    try
                    {

                         // Blocks this worker thread until the API call returns.
                         var apiImages = _apiService.GetDocumentationImageUrlsOnGroup(group.Id).ConfigureAwait(false).GetAwaiter().GetResult();
                        if (apiImages.Any())
                        {
                            // Except is set-based: it drops URLs the group already holds and also
                            // collapses duplicates within the API list. Only a non-empty result
                            // triggers a save.
                            var onlyNewApiImages = apiImages.Except(group.DocumentationImages);
                            if (onlyNewApiImages.Any())
                            {
                                group.AddDocumentationImages(onlyNewApiImages);
                                _projectsService.SaveAll();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log($"When trying to get documentation images for {group.Id} {group.LevelName} we got an error", ex);
                    }
                });
            }
            
        }

    }
}
