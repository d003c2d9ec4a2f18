/*
 * Runs the measuring screen for one project or one bolt group: it loads that scope's bolts into
 * Bolts in natural name order with a one-line summary in BoltData, and starts other views through
 * ApplicationCommands navigation and pop-ups. Results come back through OnNavigatedTo, which turns
 * a scanned measurement code into a capture of that bolt, reports a retag, or continues adding a
 * bolt with tagging. Capture events drive the measuring loop, which keeps scanning until every
 * bolt has the same number of measurements. Private fields such as _scanForMeasure, _addingBolt
 * and _tagBeforeRetag carry state from a command to the next OnNavigatedTo.
 */
using ElneRa.Core;
using ElneRa.Core.Events;
using ElneRa.Core.Extensions;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using ElneRa.Measuring.Navigation;
using NaturalSort.Extension;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Data;

namespace ElneRa.Measuring.ViewModels
{
  public class MeasuringViewModel : ViewModelBase
  {
    private readonly IEventAggregator _eventAggregator;
    private readonly ISettingsService _settingsService;
    private readonly IProjectsService _projectsService;
    private readonly IDialogService _dialogService;
    private readonly IPremeasureRepository _premeasureRepository;
    private ObservableCollection<Bolt> _bolts = new ObservableCollection<Bolt>();
    private string _boltData;
    private Project _project;
    private ProjectGroup _projectGroup;
    private Bolt _selectedBolt;
    private bool _showFilter;
    private bool _SortingByHighGain;
    private bool _SortingByMeasured;
    private bool _SortingByNoMeasurement;
    private bool _SortingByNoTag;
    /// <summary>
    /// The interval is in milliseconds. The timer is started only in OnNavigatedTo, after a retag
    /// has been reported.
    /// </summary>
    private readonly Timer _retagStatusTimer = new Timer(5000);
    private bool _CanSave;
    private string _ProjectName;
    private string _boltGroup;
    private string _ProjectDescription;
    private bool _ShowAdvanced;
    private bool _CanTagAll;
    private string _RetagMessage;
    /// <summary>
    /// Set by RaiseMeasureCommand and cleared only by RaiseTagAllCommand. While it is set,
    /// OnNavigatedTo treats a payload's CodeForMeasurement as a bolt to capture.
    /// </summary>
    private bool _scanForMeasure;
    /// <summary>
    /// Token of the subscription made by RaiseScanAndHighlightCommand, so that the handler can
    /// unsubscribe after its first code.
    /// </summary>
    private SubscriptionToken _tagForHighlightReceivedEventTicket;
    /// <summary>
    /// Display name of the bolt last sent to capture from a scan. RaiseMeasureCommand passes it to
    /// the scan view as LastCapturedBolt, and Exit resets it to empty.
    /// </summary>
    private string _lastCapturedBolt;
    public Bolt SelectedBolt { get => _selectedBolt; set => SetProperty(ref _selectedBolt, value); }
    /// <summary>
    /// The Project and ProjectGroup setters each rebuild Bolts through SetBoltData, so assigning
    /// both reloads the list twice.
    /// </summary>
    public Project Project { get => _project; set { SetProperty(ref _project, value); SetBoltData(); } }
    public ObservableCollection<Bolt> Bolts { get => _bolts; set => SetProperty(ref _bolts, value); }
    public ICollectionView BoltsView => CollectionViewSource.View;
    public CollectionViewSource CollectionViewSource { get; } = new CollectionViewSource();
    public ProjectGroup ProjectGroup { get => _projectGroup; set { SetProperty(ref _projectGroup, value); SetBoltData(); } }
    public bool CanSave { get => _CanSave; set => SetProperty(ref _CanSave, value); }
    public string ProjectName { get => _ProjectName; set => SetProperty(ref _ProjectName, value); }
    public string BoltGroup { get => _boltGroup; set => SetProperty(ref _boltGroup, value); }
    public string ProjectDescription { get => _ProjectDescription; set => SetProperty(ref _ProjectDescription, value); }
    public string BoltData { get => _boltData; set => SetProperty(ref _boltData, value); }
    public bool ShowFilter { get => _showFilter; set => SetProperty(ref _showFilter, value); }
    public bool SortingByNoTag { get => _SortingByNoTag; set => SetProperty(ref _SortingByNoTag, value); }
    public bool SortingByNoMeasurement { get => _SortingByNoMeasurement; set => SetProperty(ref _SortingByNoMeasurement, value); }
    public bool SortingByMeasured { get => _SortingByMeasured; set => SetProperty(ref _SortingByMeasured, value); }
    public bool SortingByHighGain { get => _SortingByHighGain; set => SetProperty(ref _SortingByHighGain, value); }
    public bool ShowAdvanced { get => _ShowAdvanced; set => SetProperty(ref _ShowAdvanced, value); }
    /// <summary>
    /// The getter ignores _CanTagAll and recomputes on every read: it is true while any bolt has no
    /// tag, and false for an empty list. Bindings therefore learn of changes only through the
    /// RaisePropertyChanged("CanTagAll") calls.
    /// </summary>
    public bool CanTagAll
    {
      get => _bolts.Any(b => !b.HasTag);
      set => SetProperty(ref _CanTagAll, value);
    }

    public string RetagMessage { get => _RetagMessage; set => SetProperty(ref _RetagMessage, value); }

    public MeasuringViewModel(IApplicationCommands applicationCommands, IEventAggregator eventAggregator, ISettingsService settingsService, IProjectsService projectsService, IDialogService dialogService, IPremeasureRepository premeasureRepository)
      : base(applicationCommands)
    {
      _eventAggregator = eventAggregator;
      _settingsService = settingsService;
      _projectsService = projectsService;
      _dialogService = dialogService;
      _premeasureRepository = premeasureRepository;
      _eventAggregator.GetEvent<CaptureDoneEvent>().Subscribe(CaptureDoneEventHandler);
      _eventAggregator.GetEvent<CaptureCancelledEvent>().Subscribe(CaptureCancelledEventHandler);
      // With no SynchronizingObject, Elapsed runs on a thread-pool thread. Stopping the timer
      // inside the handler makes each Start fire once.
      _retagStatusTimer.Elapsed += (object sender, ElapsedEventArgs args) => { RetagMessage = null; _retagStatusTimer.Stop(); };
    }


    private void CaptureCancelledEventHandler()
    {
      GoHome();
    }

    /// <summary>
    /// Bolts must not be empty here, because Max of an empty sequence throws. For example, with
    /// counts 2, 2 and 1 the maximum is 2 and one bolt differs, so the round is unfinished and
    /// scanning goes on. With counts 2, 2 and 2 the round is complete.
    /// </summary>
    private void CaptureDoneEventHandler(CaptureResult captureResult)
    {
      int currentMaxElongationsCount = Bolts.Max(b => b.NumberOfMeasurements);
      if (Bolts.Any(b => b.NumberOfMeasurements != currentMaxElongationsCount))
      {

        // _lastBoltSentToCapture is the bolt that OnNavigatedTo resolved from the scanned code. A
        // capture outside the limits gets the review dialog only on a bolt that already has more
        // than one measurement.
        if (_lastBoltSentToCapture.NumberOfMeasurements > 1 && (captureResult.CaptureAboveMax || captureResult.CaptureBelowMinimum))
        {
          DialogParameters p = new DialogParameters();
          p.Add("MeasureringViewBolts", Bolts);
          p.Add("CaptureOutSideThreshold", captureResult);
          // Dispatcher.Invoke opens the modal dialog on the UI thread and blocks this handler
          // until the Invoke returns.
          Application.Current.Dispatcher.Invoke(() => _dialogService.ShowDialog("PostMeasurementDialog", p, PostSingleMeasureDialogCallback));
        }
        else
        {
          RaiseMeasureCommand();
        }
      }
      else
      {
        // Every bolt now holds the same count, so the project can be saved and the results are
        // shown.
        CanSave = true;
        RaisePostMeasureDialog();
      }
    }

    private void RaisePostMeasureDialog()
    {
      DialogParameters p = new DialogParameters();
      p.Add("MeasureringViewBolts", Bolts);
      Application.Current.Dispatcher.Invoke(() => _dialogService.ShowDialog("PostMeasurementDialog", p, PostMeasureDialogCallback));
    }

    private void PostMeasureDialogCallback(IDialogResult obj)
    {
      GoHome();
    }

    /// <summary>
    /// Cancel drops the bolt's newest elongation and sends the same bolt back to CaptureView with
    /// the current scope. Any other result goes on to scan the next bolt.
    /// </summary>
    private void PostSingleMeasureDialogCallback(IDialogResult obj)
    {
      if (obj.Result == ButtonResult.Cancel)
      {
        _lastBoltSentToCapture.Elongations.RemoveAt(_lastBoltSentToCapture.Elongations.Count - 1);
        var x = new Navigation.CaptureNavigationContainer() { Bolt = _lastBoltSentToCapture, Project = Project, ProjectGroup = ProjectGroup };
        ApplicationCommands.NavigateWithPayloadCommand.Execute(new Tuple<string,  INavigationPayload>("CaptureView", x));
      }
      else
        RaiseMeasureCommand();
    }

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
      CanSave = true;
      base.OnNavigatedTo(navigationContext);
      // A payload of another type skips all three branches and leaves the current scope and bolts
      // as they are.
      if (navigationContext.Parameters[NavigationParameterNames.Payload] is MeasuringNavigationContainer c)
      {
        // The flag stays set across later arrivals, so every code that returns while measuring is
        // taken as the next bolt to capture.
        if (_scanForMeasure && !string.IsNullOrEmpty(c.CodeForMeasurement))
        {
          _lastBoltSentToCapture = _projectsService.GetBoltFromTagId(c.CodeForMeasurement);
          // A tag of no bolt, or of a bolt not in this list, is refused and the view stays put.
          if (!Bolts.Contains(_lastBoltSentToCapture))
          {
            Logger.Log("Scanned tag for different bolt group");
            Logger.Log($"bolt.ParentGroupReference: {_lastBoltSentToCapture?.ParentGroupReference}");
            Logger.Log($"ProjectGroup.Id: {ProjectGroup?.Id}");
            Logger.Log("ProjectGroup.Tag: " + c.CodeForMeasurement);
            DialogParameters p = new DialogParameters();
            p.Add("Text", "The scanned tag belongs to a bolt group");
            _dialogService.ShowDialog("ErrorDialog", p, null);
            return;
          }
          // Kept for the LastCapturedBolt of the next scan container, which RaiseMeasureCommand
          // builds before Exit clears the field.
          _lastCapturedBolt = _lastBoltSentToCapture.BoltDisplayName;

          Navigation.CaptureNavigationContainer x = new Navigation.CaptureNavigationContainer() { Bolt = _lastBoltSentToCapture, Project = Project, ProjectGroup = ProjectGroup };
          ApplicationCommands.NavigateWithPayloadCommand.Execute(new Tuple<string,  INavigationPayload>("CaptureView", x));
          // Returning here skips the breadcrumb and list refresh below, since the view leaves at
          // once for capture.
          return;
        }
        else if (c.Project != null)
        {
          // The view model is reused: a project's list must not keep an earlier group's bolts.
          ProjectGroup = null;
          Project = c.Project;
          ProjectName = Project.ProjectName;
          ProjectDescription = Project.ProjectDescription;
        } 
        else
        {
            // Project is cleared first so that SetBoltData, run by the ProjectGroup setter, loads
            // only the group's bolts.
            Project = null;
            ProjectGroup = c.ProjectGroup;
            if (ProjectGroup != null)
            {
              BoltGroup = ProjectGroup.LevelName;
              // Name and description come from the group's parent project. If that project is not
              // found, they keep their earlier values.
              Project p = _projectsService.GetProjectFromId(ProjectGroup.ProjectReference);
              if (p != null)
              {
                ProjectName = p.ProjectName;
                ProjectDescription = p.ProjectDescription;
              }
            }
        }
      }
      // _addingBolt is set by RaiseAddBoltCommand, so returning from the bolt editor goes straight
      // on to tagging the untagged bolts.
      if (_addingBolt)
      {
        _addingBolt = false;
        RaiseTagAllCommand();
      }
      // _tagBeforeRetag holds the old tag, captured before the scan. The message shows old and new
      // tags and clears after the timer's five seconds.
      if (!string.IsNullOrEmpty(_tagBeforeRetag))
      {
        RetagMessage = $"We retaged {SelectedBolt.BoltDisplayName} from {_tagBeforeRetag} to {SelectedBolt.Tag}";
        _tagBeforeRetag = string.Empty;
        // The timer's one Elapsed handler, attached in the constructor, clears the message.
        _retagStatusTimer.Start();
      }

      // Reached on every arrival that does not return early. The reload puts the list back in name
      // order, which replaces any sort chosen earlier, while the SortingBy flags keep their
      // values.
      SetBreadcrumb();
      SetBoltData();
      RaisePropertyChanged("CanTagAll");
      RaisePropertyChanged("Bolts");
    }

    private void SetBreadcrumb()
    {
      var container = new BreadCrumbInfo() { Project = Project, ProjectGroup = ProjectGroup };
      _eventAggregator.GetEvent<ShowBreadcrumbEvent>().Publish(container);
    }

    /// <summary>
    /// When both Project and ProjectGroup are set, both sets of bolts are appended. Natural sort
    /// ignoring case puts "bolt 2" before "Bolt 10". The summary is taken from the first bolt only,
    /// for example "12 Bolts - type / size / material / length / flange / washers / spring
    /// constant". With no bolts, BoltData keeps its previous text.
    /// </summary>
    private void SetBoltData()
    {
      Bolts.Clear();
      if (Project != null)
        Bolts.AddRange(Project.BoltDescendants.OrderBy(x => x.BoltDisplayName, StringComparison.OrdinalIgnoreCase.WithNaturalSort()));
      if (ProjectGroup != null)
        Bolts.AddRange(ProjectGroup.BoltDescendants.OrderBy(x => x.BoltDisplayName, StringComparison.OrdinalIgnoreCase.WithNaturalSort()));
      if (Bolts.Any())
      {
        string matText = Bolts.First().Material.Description();
        string boltSize = Bolts.First().BoltSize.Description();
        string boltType = Bolts.First().BoltType.Description();
        StringBuilder sb = new StringBuilder();
        sb.Append(Bolts.Count());
        sb.Append(" Bolts - ");
        sb.Append(boltType);
        sb.Append(" / ");
        sb.Append(boltSize);
        sb.Append(" / ");
        sb.Append(matText);
        sb.Append(" / ");
        // "F" gives fixed-point output with the current culture's default number of decimal
        // digits.
        sb.Append(Bolts.First().ApxLength.ToString("F"));
        sb.Append(" / ");
        sb.Append(Bolts.First().Flange);
        sb.Append(" / ");
        sb.Append(Bolts.First().NrWashers);
        sb.Append(" / ");
        sb.Append(Bolts.First().SpringConstant);
        BoltData = sb.ToString();
      }
      RaisePropertyChanged("CanTagAll");
    }

    /// <summary>
    /// Each command property builds a new DelegateCommand on every read.
    /// </summary>
    public DelegateCommand ShowFilterCommand => new DelegateCommand(() => { ShowFilter = !ShowFilter; });

    public DelegateCommand SaveProjectCommand => new DelegateCommand(RaiseSaveProjectCommand);

    public DelegateCommand DeleteCommand => new DelegateCommand(RaiseDeleteCommand);

    public DelegateCommand AdvancedCommand => new DelegateCommand(RaiseAdvancedCommand);

    public DelegateCommand SortByNotag => new DelegateCommand(RaiseSortByNotag);
    public DelegateCommand SortByMeasured => new DelegateCommand(RaiseSortByMeasured);

    public DelegateCommand SortByNoMeasurement => new DelegateCommand(RaiseSortByNoMeasurement);

    public DelegateCommand SortByHighGain => new DelegateCommand(RaiseSortByHighGain);

    public DelegateCommand MeasureCommand => new DelegateCommand(RaiseMeasureCommand);

    public DelegateCommand ViewBolt => new DelegateCommand(RaiseViewBolt);

    public DelegateCommand TagAllCommand => new DelegateCommand(RaiseTagAllCommand);

    public DelegateCommand RetagCommand => new DelegateCommand(RaiseRetagCommand);

    public DelegateCommand AddBoltCommand => new DelegateCommand(RaiseAddBoltCommand);

    public DelegateCommand ScanAndHighlightCommand => new DelegateCommand(RaiseScanAndHighlightCommand);

    public DelegateCommand EditBoltDataCommand => new DelegateCommand(RaiseEditBoltDataCommand);

    private void RaiseAdvancedCommand()
    {
      ShowAdvanced = !ShowAdvanced;
    }

    private void RaiseSaveProjectCommand()
    {
      GoHome();
    }

    private void PauseProjectDialogCallBack(IDialogResult obj)
    {
      if (obj.Result == ButtonResult.OK)
      {
        ApplicationCommands.NavigateCommand.Execute("HomeView");
      }
    }

    private void RaiseDeleteCommand()
    {
      _dialogService.ShowDialog("DeleteBoltDialog", new DialogParameters(), DeleteDialogCallback);
    }

    /// <summary>
    /// Nothing happens unless the result is OK and a bolt is selected. The tag is read for
    /// UndoUsedBolt before DeleteData runs. Version is raised only if the bolt's project is found,
    /// and SaveAll runs either way.
    /// </summary>
    private void DeleteDialogCallback(IDialogResult obj)
    {
      if (obj.Result == ButtonResult.OK)
      {
        if (SelectedBolt == null)
          return;
        _premeasureRepository.UndoUsedBolt(SelectedBolt.Tag);
        SelectedBolt.DeleteData();
        var p = _projectsService.GetProjectFromId(SelectedBolt.ProjectReference);
        if (p != null) p.Version++;
        _projectsService.SaveAll();
        RaisePropertyChanged("CanTagAll");
      }
    }

    private void RaiseRetagCommand()
    {
      // The project id comes from the group when there is one, and otherwise from Project, which
      // must then be non-null.
      ScanTagsContainer container = new ScanTagsContainer { RetagBolt = SelectedBolt, RetagProjectId = ProjectGroup?.ProjectReference ?? Project.Id };
      // The old tag is kept so that OnNavigatedTo can report the change on return. SelectedBolt
      // must not be null here.
      _tagBeforeRetag = SelectedBolt.Tag;
      ApplicationCommands.PopUpCommand.Execute(new Tuple<string, INavigationPayload>("ScanTagView", container));
      Exit();
    }
    private bool _addingBolt;
    private void RaiseAddBoltCommand()
    {
      // In project scope _projectGroup is null, so the container carries no group.
      BoltViewContainer container = new BoltViewContainer
      {
        ProjectGroup = _projectGroup,
        ReturnIsPopUp = false
      };
      _addingBolt = true;
      ApplicationCommands.PopUpCommand.Execute(new Tuple<string, INavigationPayload>("BoltsView", container));

    }
    private void RaiseScanAndHighlightCommand()
    {
      ScanTagsContainer container = new ScanTagsContainer { ScanAndHighLight = true };
      ApplicationCommands.PopUpCommand.Execute(new Tuple<string, INavigationPayload>("ScanTagView", container));
      // The subscription is made after the pop-up opens and lasts for one code, because the
      // handler unsubscribes itself.
      _tagForHighlightReceivedEventTicket = _eventAggregator.GetEvent<TagForHighlightReceivedEvent>().Subscribe(TagForHighlightReceivedEventHandler);
      Exit();
    }

    private void TagForHighlightReceivedEventHandler(string code)
    {
      // SingleOrDefault throws if two bolts share the tag. An unknown or empty tag (Back, a
      // timed-out scan) only ends the subscription, with no beep and no selection.
      if (!string.IsNullOrEmpty(code) && Bolts.SingleOrDefault(b => b.Tag == code) is Bolt)
      {
        Console.Beep();
        // The bolt is looked up a second time to select it, so the tag's bolt list is searched
        // twice.
        SelectedBolt = Bolts.SingleOrDefault(b => b.Tag == code);
      }
      _eventAggregator.GetEvent<TagForHighlightReceivedEvent>().Unsubscribe(_tagForHighlightReceivedEventTicket);
    }

    private void RaiseEditBoltDataCommand()
    {
      BoltViewContainer container = new BoltViewContainer
      {
        ProjectGroup = _projectGroup,
        ReturnIsPopUp = false,
        EditBolt = true
      };
      ApplicationCommands.PopUpCommand.Execute(new Tuple<string, INavigationPayload>("BoltsView", container));
    }

    private void RaiseTagAllCommand()
    {
      // Clearing the flag stops codes from the tagging scan being taken as measurement codes when
      // this view is entered again.
      _scanForMeasure = false;
      ScanTagsContainer container = new ScanTagsContainer();
      container.ScanAll = true;
      container.ReturnToGroup = ProjectGroup;
      // The query is deferred. It runs when the scan view enumerates it, over this Bolts instance
      // and against each bolt's HasTag at that moment, ordered by BoltNumber.
      container.Bolts = Bolts.Where(b => !b.HasTag).OrderBy(b => b.BoltNumber);
      ApplicationCommands.PopUpCommand.Execute(new Tuple<string, INavigationPayload>("ScanTagView", container));
      Exit();
    }

    private void Exit()
    {
      // Resetting the last captured name means the next scan container starts without one unless a
      // measurement scan sets it again.
      _lastCapturedBolt = string.Empty;
    }

    private void RaiseViewBolt()
    {
      BoltDetailsNavigationContainer container = new BoltDetailsNavigationContainer(SelectedBolt);
      ApplicationCommands.NavigateWithPayloadCommand.Execute(new Tuple<string, INavigationPayload>("BoltDetailsView", container));
      Exit();
    }

    private string _tagBeforeRetag = null;

    private Bolt _lastBoltSentToCapture;

    private void RaiseMeasureCommand()
    {
      // Also called by the capture handlers to scan the next bolt. The container copies
      // _lastCapturedBolt before Exit clears it.
      ScanTagsContainer container = new ScanTagsContainer { ScanForMeasure = true, LastCapturedBolt = _lastCapturedBolt };
      _scanForMeasure = true;
      ApplicationCommands.PopUpCommand.Execute(new Tuple<string, INavigationPayload>("ScanTagView", container));
      Exit();
    }

    private void RaiseSortByNotag()
    {
      // Each sort sets its own flag and clears the other three, so exactly one SortingBy flag is
      // true afterwards.
      SortingByNoTag = true;
      SortingByNoMeasurement = false;
      SortingByMeasured = false;
      SortingByHighGain = false;
      // Each sort replaces the collection with a stable reorder of the current order, so bolts
      // with the same key keep their previous relative order. This one puts untagged bolts first,
      // because false sorts before true.
      Bolts = new ObservableCollection<Bolt>(Bolts.OrderBy(b => b.HasTag));
    }

    private void RaiseSortByNoMeasurement()
    {
      SortingByNoTag = false;
      SortingByNoMeasurement = true;
      SortingByMeasured = false;
      SortingByHighGain = false;
      // Bolts without measurements come first.
      Bolts = new ObservableCollection<Bolt>(Bolts.OrderBy(b => b.Measurements.Any()));
    }

    private void RaiseSortByMeasured()
    {
      SortingByNoTag = false;
      SortingByNoMeasurement = false;
      SortingByMeasured = true;
      SortingByHighGain = false;
      // Bolts with measurements come first, so this is the reverse of the no-measurement sort.
      Bolts = new ObservableCollection<Bolt>(Bolts.OrderBy(b => !b.Measurements.Any()));
    }

    private void RaiseSortByHighGain()
    {
      SortingByNoTag = false;
      SortingByNoMeasurement = false;
      SortingByMeasured = false;
      SortingByHighGain = true;
      // Bolts whose last gain is above the gain limit come first, and those at or below it go
      // last.
      Bolts = new ObservableCollection<Bolt>(Bolts.OrderBy(b => b.LastGain <= _settingsService.GainLimit));
    }
  }
}
