/*
 * Backs the project list screen: it holds the project collection and the selected project, and
 * turns commands into navigation, dialogs and changes to the project service. SelectedProject is
 * set through its public setter or by ProjectSelectedEvent, and most commands act on it. QR import
 * goes through a QrCodeHandlerService built in the constructor with four methods of this class as
 * callbacks, which let it set VideoFrame, end the scan, show an error and report an added group.
 * DoingQRScan is true between RaiseAddFromQRCode and StopQRScanning. The group from a finished QR
 * import is kept in DoneQrCodeGroup until the info dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using ElneRa.Core;
using ElneRa.Core.Events;
using ElneRa.Core.Extensions;
using ElneRa.Core.Models;
using ElneRa.Core.Models.SM2;
using ElneRa.Core.Services;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace ElneRa.Projects.ViewModels
{
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Screen model for the project list. Deletes, imports and duplicates call SaveAll at once.
    /// </summary>
    public class ProjectsViewModel : ViewModelBase
    {
        private readonly IProjectsService _projectsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogService _dialogService;
        private readonly IReportingService _reportingService;
        private readonly IPremeasureRepository _premeasureRepository;
        private readonly QrCodeHandlerService _qrCodeHandlerService;
        private readonly ICameraService _cameraService;

        private string _ProjectsLabel;
        /// <summary>
        /// Assigned in OnNavigatedTo from the service, so it stays null until the view is first
        /// navigated to.
        /// </summary>
        private ObservableCollection<Project> _projects;
        private Project _SelectedProject;
        private bool _DoingQRScan;
        private BitmapImage _videoFrame;

        public string ProjectsLabel
        {
            get => _ProjectsLabel;
            set => SetProperty(ref _ProjectsLabel, value);
        }

        public ObservableCollection<Project> Projects
        {
            get => _projects;
            set => SetProperty(ref _projects, value);
        }

        public Project SelectedProject
        {
            get => _SelectedProject;
            set => SetProperty(ref _SelectedProject, value);
        }

        public bool DoingQRScan
        {
            get => _DoingQRScan;
            set => SetProperty(ref _DoingQRScan, value);
        }

        public BitmapImage VideoFrame
        {
            get => _videoFrame;
            set => SetProperty(ref _videoFrame, value);
        }

        public DelegateCommand NewProjectCommand => new DelegateCommand(RaiseNewProjectCommand);
        public DelegateCommand ViewProjectCommand => new DelegateCommand(RaiseViewProjectCommand);
        public DelegateCommand EditProjectCommand => new DelegateCommand(RaiseEditProjectCommand);
        public DelegateCommand DeleteProjectCommand => new DelegateCommand(RaiseDeleteProjectCommand);
        public DelegateCommand DuplicateProjectCommand => new DelegateCommand(RaiseDuplicateProjectCommand);
        public DelegateCommand AddFromQRCode => new DelegateCommand(RaiseAddFromQRCode);
        public DelegateCommand ExitQr => new DelegateCommand(RaiseExitQrCommand);
        public DelegateCommand BackCommand => new DelegateCommand(RaiseBackCommand);
        public DelegateCommand<string> CreateReportCommand => new DelegateCommand<string>(RaiseReportCommand);

        public DelegateCommand<string> CreateExportProjectCommand =>
            new DelegateCommand<string>(RaiseExportProjectCommand);

        public DelegateCommand<OpenFileDialog> CreateImportProjectCommand =>
            new DelegateCommand<OpenFileDialog>(RaiseImportProjectCommand);

        /// <summary>
        /// Group reported by the last QR import; Callback reads it when the user confirms and
        /// clears it when they decline.
        /// </summary>
        private ProjectGroup DoneQrCodeGroup = null;

        public ProjectsViewModel(IApplicationCommands applicationCommands,
            IProjectsService projectsService, IEventAggregator eventAggregator,
            IDialogService dialogService, IReportingService reportingService,
            IPremeasureRepository premeasureRepository,
            ICameraService cameraService) : base(
            applicationCommands)
        {
            _projectsService = projectsService;
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _reportingService = reportingService;
            _premeasureRepository = premeasureRepository;
            _cameraService = cameraService;
            ProjectsLabel = "Projects";
            // Any published project becomes the selection used by the view, edit, duplicate,
            // report, export and delete commands.
            _eventAggregator.GetEvent<ProjectSelectedEvent>().Subscribe(project => SelectedProject = project);
            // The handler gets these four methods as callbacks plus the same project and camera
            // services this view model uses.
            _qrCodeHandlerService = new QrCodeHandlerService(ShowImage, StopQRScanning, ErrorGettingQrCode,
                DoneAddingFromQrCode, projectsService,cameraService);
        }

        private void ErrorGettingQrCode(string error)
        {
            // Error dialogs take their message under the "Text" key and need no callback.
            DialogParameters dp = new DialogParameters {{"Text", error}};
            _dialogService.ShowDialog("ErrorDialog", dp, null);
        }

        private void RaiseAddFromQRCode()
        {
            _qrCodeHandlerService.SetupVideoAndCapture();
            DoingQRScan = true;
        }

        private void StopQRScanning()
        {
            // The beep marks the end of a scan, and clearing VideoFrame drops the last frame
            // shown.
            Console.Beep();
            VideoFrame = null;
            DoingQRScan = false;
        }

        private void DoneAddingFromQrCode(ProjectGroup obj, string path)
        {
            DoneQrCodeGroup = obj;
            // Only the first bolt's size is described, so obj.Bolts must hold at least one entry;
            // First throws on an empty sequence.
            string infoText = $"{path}. {obj.Description} Bolt size {obj.Bolts.First().BoltSize.Description()} added. Proceed to add traceability tags.";
            DialogParameters dp = new DialogParameters { { "Text", infoText } };
            _dialogService.ShowDialog("InfoDialog", dp, Callback);
        }

        private void Callback(IDialogResult obj)
        {
            // Only OK navigates to MeasuringView with the stored group; any other result drops it.
            if (obj.Result == ButtonResult.OK)
            {
                MeasuringNavigationContainer container =
                    new MeasuringNavigationContainer {ProjectGroup = DoneQrCodeGroup};
                ApplicationCommands.NavigateWithPayloadCommand.Execute(
                    new Tuple<string, INavigationPayload>("MeasuringView", container));
            }
            else
            {
                DoneQrCodeGroup = null;
            }
        }

        private void ShowImage(BitmapImage bi)
        {
            VideoFrame = bi;
        }


        private void RaiseDeleteProjectCommand()
        {
            DialogParameters dp = new DialogParameters();
            _dialogService.ShowDialog("DeleteProjectDialog", dp, DeleteDialogCallback);
        }

        private void DeleteDialogCallback(IDialogResult obj)
        {
            // Needs both OK and a selection; a confirmed delete with no selection does nothing.
            if (obj.Result == ButtonResult.OK && SelectedProject != null)
            {
                // Each bolt's tag is passed to UndoUsedBolt before the project leaves the list.
                foreach (Bolt bolt in SelectedProject.BoltDescendants)
                {
                    _premeasureRepository.UndoUsedBolt(bolt.Tag);
                }

                _projectsService.Projects.Remove(SelectedProject);
                _projectsService.SaveAll();
            }
        }

        private void RaiseDuplicateProjectCommand()
        {
            var oldId = SelectedProject.Id;
            // Select is lazy, so the ids are read from SelectedProject when the loop below runs,
            // not here.
            var allIds = SelectedProject.MaingroupDescendants.Select(g => g.Id);
            // PreserveReferencesHandling.All writes $id and $ref markers, so shared objects and
            // loops in the project graph come back as single instances after deserialising.
            var json = JsonConvert.SerializeObject(SelectedProject, Formatting.Indented,
                new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.All,
                    ReferenceLoopHandling = ReferenceLoopHandling.Serialize
                });

            // Text replacement swaps every occurrence of a Guid, so references to it elsewhere in
            // the JSON follow the new value. Example: project id A with groups B and C gives a
            // copy where A, B and C each become their own fresh Guid.
            json = json.Replace(oldId.ToString(), Guid.NewGuid().ToString());
            foreach (Guid id in allIds)
            {
                json = json.Replace(id.ToString(), Guid.NewGuid().ToString());
            }

            var copy = JsonConvert.DeserializeObject<Project>(json);
            // "g" is the current culture's general short date and time, which sets the copy's name
            // apart from the source.
            copy.ProjectName = $"{copy.ProjectName} {DateTime.Now.ToString("g")}";
            //delete bolt readings
            foreach (var item in copy.BoltDescendants)
            {
                // The copy keeps its structure and tags, but each bolt's data is cleared with
                // DeleteData.
                item.DeleteData();
            }

            _projectsService.Projects.Add(copy);
            _projectsService.SaveAll();
        }

        private void RaiseReportCommand(string filePath)
        {
            // filePath is passed through unchanged; writing the CSV is left to the reporting
            // service.
            _reportingService.DoCsvReport(SelectedProject, filePath);
        }

        private void RaiseExportProjectCommand(string filename)
        {
            var json = JsonConvert.SerializeObject(SelectedProject, Formatting.Indented,
                new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.All,
                    ReferenceLoopHandling = ReferenceLoopHandling.Serialize
                });
            // Uses the same settings as duplicate, and the JSON branch of import deserialises this
            // format back into a Project.
            File.WriteAllText(filename, json);
        }

        private void RaiseImportProjectCommand(OpenFileDialog openFileDialog)
        {
            // ToLower makes the extension check case-insensitive; any other file is read as JSON.
            if (openFileDialog.FileName.ToLower().EndsWith("sm2"))
            {
                var stream = openFileDialog.OpenFile();
                // The copy overwrites any earlier import.SM2 beside the running assembly, and its
                // path travels with the Group in tempFileLocation.
                string fn = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\import.SM2";
                File.Copy(openFileDialog.FileName, fn, true);
                // The Group reads from the stream opened on the chosen file, not from the copy.
                Group gp = new Group(stream);
                gp.tempFileLocation = fn;
                ApplicationCommands.PopUpCommand.Execute(
                    new Tuple<string, INavigationPayload>("ImportSm2", gp));
            }
            else
            {
                var jsonText = File.ReadAllText(openFileDialog.FileName);
                var project = JsonConvert.DeserializeObject<Project>(jsonText);
                // Project ids must be unique in the service; a clash shows an error and leaves the
                // list unchanged.
                if (_projectsService.GetProjectFromId(project.Id) != null)
                {
                    DialogParameters parameters = new DialogParameters();
                    parameters.Add("Text", "Can't import because a project with this ID already exists");
                    _dialogService.ShowDialog("ErrorDialog", parameters, null);
                    return;
                }

                _projectsService.Projects.Add(project);
                _projectsService.SaveAll();
            }
        }


        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Reassigned on every visit, so the list shows whatever collection the service
            // currently returns.
            Projects = _projectsService.Projects;
        }

        #region Navigate

        private void RaiseBackCommand()
        {
            GoHome();
        }

        private void RaiseExitQrCommand()
        {
            // A running camera calls StopQRScanning itself once stopped.
            _cameraService.Stop();
            if (DoingQRScan) StopQRScanning();
        }

        private void RaiseNewProjectCommand()
        {
            // A new project starts with an empty name and a fresh Guid, and passes the same true
            // flag as edit, where view passes false.
            ProjectViewNavigationContainer container =
                new ProjectViewNavigationContainer(new Project("") {Id = Guid.NewGuid()}, true, "ProjectsView");
            ApplicationCommands.PopUpCommand.Execute(
                new Tuple<string, INavigationPayload>("ProjectView", container));
        }

        private void RaiseViewProjectCommand()
        {
            ProjectViewNavigationContainer container =
                new ProjectViewNavigationContainer(SelectedProject, false, "ProjectsView");
            ApplicationCommands.PopUpCommand.Execute(
                new Tuple<string, INavigationPayload>("ProjectView", container));
        }

        private void RaiseEditProjectCommand()
        {
            ProjectViewNavigationContainer container =
                new ProjectViewNavigationContainer(SelectedProject, true, "ProjectsView");
            ApplicationCommands.PopUpCommand.Execute(
                new Tuple<string, INavigationPayload>("ProjectView", container));
        }

        #endregion
    }
}
