/*
 * Handles RFID tag scans in several modes chosen by the ScanTagsContainer payload on arrival:
 * returning a scanned code for measurement, highlighting a bolt, retagging one bolt, or assigning
 * tags to a list of bolts in turn. OnNavigatedTo subscribes to the tag and connection-failure
 * events and starts the scanner. TagReceivedEventHandler routes each tag and either restarts the
 * scan or calls Exit. A tag found in the local premeasure repository copies that bolt's data onto
 * the current bolt and marks the entry used. Exit cancels scanning, unsubscribes, resets state and
 * returns to MeasuringView, with a code payload or a highlight event depending on the mode.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using ElneRa.Core;
using ElneRa.Core.Events;
using ElneRa.Core.Extensions;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using ElneRa.Measuring.Navigation;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace ElneRa.Measuring.ViewModels
{
    public class ScanTagViewModel : ViewModelBase
    {
        private readonly ISettingsService _settingsService;
        private readonly IScanTagService _scanTagService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IProjectsService _projectsService;
        private readonly IPremeasureRepository _premeasureRepository;
        private SubscriptionToken _tagReceivedEventToken;
        /// <summary>
        /// In assignment mode these are the bolts awaiting tags. The list is re-sorted after each
        /// assignment so that untagged bolts come first.
        /// </summary>
        private ObservableCollection<Bolt> _bolts = new ObservableCollection<Bolt>();
        /// <summary>
        /// A non-null value marks retag mode; Exit resets it.
        /// </summary>
        private Bolt _retagBolt;
        private Guid _retagProjectId;
        /// <summary>
        /// Set by measure and highlight scans and read by Exit to choose where to navigate. Null or
        /// empty gives a plain return to MeasuringView.
        /// </summary>
        private string _codeForMeasurement;
        private Bolt _currentBolt;
        private string _Title;
        private string _subTitle;
        private bool _ScanForMeasure;
        private bool _PremeasureAlreadyUsed;
        private bool _BoltExists;
        private bool _noOverview;
        private int _wait;
        private string _Message;

        #region Commands

        public DelegateCommand BackCommand => new DelegateCommand(RaiseBackCommand);
        /// <summary>
        /// Set only by OnNavigatedTo in highlight mode and cleared in Exit.
        /// </summary>
        private bool _scanAndHighLight { get; set; }

        #endregion

        #region Constructor and hooks

        public ScanTagViewModel(ISettingsService settingsService, IApplicationCommands applicationCommands, IScanTagService scanTagService, IEventAggregator eventAggregator, IProjectsService projectsService, IPremeasureRepository premeasureRepository) : base(applicationCommands)
        {
            _settingsService = settingsService;
            _scanTagService = scanTagService;
            _eventAggregator = eventAggregator;
            _projectsService = projectsService;
            _premeasureRepository = premeasureRepository;
        }

        /// <summary>
        /// The tag assigned most recently in this visit. A repeat read of it is ignored, and it
        /// also selects the project whose Version is raised.
        /// </summary>
        private string _lastTag;
        private ProjectGroup _returnToGroup;
        private string _premeasureAlreadyUsedText;

        public ObservableCollection<Bolt> Bolts
        {
            get { return _bolts; }
            set { SetProperty(ref _bolts, value); }
        }

        public Bolt CurrentBolt
        {
            get { return _currentBolt; }
            set { SetProperty(ref _currentBolt, value); }
        }

        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }

        public string SubTitle
        {
            get { return _subTitle; }
            set { SetProperty(ref _subTitle, value); }
        }

        public bool ScanForMeasure
        {
            get { return _ScanForMeasure; }
            set { SetProperty(ref _ScanForMeasure, value); }
        }

        public bool PremeasureAlreadyUsed
        {
            get { return _PremeasureAlreadyUsed; }
            set { SetProperty(ref _PremeasureAlreadyUsed, value); }
        }

        public bool BoltExists
        {
            get { return _BoltExists; }
            set { SetProperty(ref _BoltExists, value); }
        }

        public bool NoOverview
        {
            get { return _noOverview; }
            set { SetProperty(ref _noOverview, value); }
        }

        public int Wait
        {
            get { return _wait; }
            set { SetProperty(ref _wait, value); }
        }

        public string Message
        {
            get { return _Message; }
            set { SetProperty(ref _Message, value); }
        }

        public string PremeasureAlreadyUsedText
        {
            get { return _premeasureAlreadyUsedText; }
            set { SetProperty(ref _premeasureAlreadyUsedText, value); }
        }


        /// <summary>
        /// The order of checks sets mode precedence: scan for measurement, then highlight, then
        /// premeasure (while retagging only a used one, to report it), retag and assignment. The
        /// first two take any code and leave at once.
        /// </summary>
        private void TagReceivedEventHandler(string code)
        {
            if (ScanForMeasure)
            {
                Console.Beep();
                _codeForMeasurement = code;
                Exit();
            }
            else if (_scanAndHighLight)
            {
                _codeForMeasurement = code;
                Exit();
            }
            else
            {
                // Checks bolts across all projects, not only the list being tagged.
                bool boltExists = _projectsService.AllBolts.Any(b => b.Tag == code);
                // A tag just assigned now exists on a bolt, so reading it again is ignored: no
                // beep, no change, and scanning simply restarts.
                if (boltExists && code == _lastTag)
                {
                    _scanTagService.StartScan();
                }
                else
                {
                    BoltExists = boltExists;
                    Console.Beep();
                    // SingleOrDefault throws if the repository holds two bolts with this tag.
                    Bolt premeasureBolt = _premeasureRepository.GetAllLocally().SingleOrDefault(b => b.Tag == code);
                    // The premeasure path applies when not retagging, or when the tag is already
                    // used in a group, in which case it is only reported. Example: retagging with
                    // an unused premeasure tag falls to the else branch, and Retag runs if no bolt
                    // has that tag.
                    if (premeasureBolt != null && (_retagBolt == null || premeasureBolt.UsedInGroup))
                    {
                        if (premeasureBolt.UsedInGroup)
                        {
                            // Each used-tag scan starts its own timer, which hides the notice
                            // after 15 seconds and stops itself on that first tick.
                            DispatcherTimer timer = new DispatcherTimer
                            {
                                Interval = TimeSpan.FromSeconds(15)
                            };
                            timer.Tick += (sender, args) =>
                            {
                                PremeasureAlreadyUsed = false;
                                timer.Stop();
                            };
                            timer.Start();
                            string projectName = "?";
                            // Any failure while looking up the bolt or its project leaves the name
                            // as "?".
                            try
                            {
                                Bolt boltFromTag = _projectsService.GetBoltFromTagId(premeasureBolt.Tag);
                                Project project = _projectsService.GetProjectFromId(boltFromTag.ProjectReference);
                                projectName = project.ProjectName;
                            }
                            catch (Exception)
                            {
                                Logger.Log("Could not debug for premeasurement used");
                            }

                            PremeasureAlreadyUsedText = $"This Premeasure tag {premeasureBolt.Tag} is already used in {projectName}"; 
                            PremeasureAlreadyUsed = true;
                            _scanTagService.StartScan();
                        }
                        else
                        {
                            // True means the last bolt got its tag and Exit has already run, so
                            // scanning must not restart.
                            if(HandlePremeasureBolt(premeasureBolt, code)) return;
                            _scanTagService.StartScan();
                        }
                    }
                    else
                    {
                        BoltExists = boltExists;
                        if (_retagBolt != null)
                        {
                            // A tag already on a bolt, or one of length 0 or 1, is rejected and
                            // scanning continues.
                            if (!BoltExists && code.Length > 1)
                            {
                                Retag(code);
                                Exit();
                            }
                            else
                            {
                                _scanTagService.StartScan();
                            }
                            return;
                        }

                        // Assignment dereferences CurrentBolt, which OnNavigatedTo sets only in
                        // ScanAll mode. If the tag already exists, nothing is assigned and the
                        // same bolt stays current.
                        if (!BoltExists)
                        {
                            CurrentBolt.HasTag = true;
                            CurrentBolt.Tag = code;
                            // Untagged bolts sort first in bolt-number order, so the new current
                            // bolt is the lowest-numbered untagged one. Example: bolts 1, 2, 3
                            // with 1 just tagged give the order 2, 3, 1 and make 2 current.
                            Bolts = new ObservableCollection<Bolt>(Bolts.OrderBy(b => b.HasTag).ThenBy(b => b.BoltNumber));
                            CurrentBolt = Bolts.FirstOrDefault(b => !b.HasTag);
                            _lastTag = code;

                            // No untagged bolt is left, so the round is complete: the version is
                            // raised, everything is saved and the view leaves.
                            if (CurrentBolt == null)
                            {
                                RaiseVersionOfProjectWithLastTag();
                                _projectsService.SaveAll();
                                Exit();
                                return;
                            }
                        }

                        _scanTagService.StartScan();
                    }
                }
            }
            
        }
        
        /// <summary>
        /// Copies data from a clone of the premeasure bolt onto the current bolt. Id, size, type,
        /// material, flange, washers and spring constant are filled only where unset. Length,
        /// batch, supplier, correction, delay, range, elongations, gain and the reference graph are
        /// always taken from the clone.
        /// </summary>
        private bool HandlePremeasureBolt(Bolt premeasureBolt, string code)
        {
            CurrentBolt.HasTag = true;
            CurrentBolt.Tag = code;
            Bolt premeasureBoltCopy = premeasureBolt.Clone();
            if (CurrentBolt.Id == Guid.Empty) CurrentBolt.Id = Guid.NewGuid();
            if (CurrentBolt.BoltSize == BoltSizes.NotSelected) CurrentBolt.BoltSize = premeasureBoltCopy.BoltSize;
            if (CurrentBolt.BoltType == BoltTypes.NotSelected) CurrentBolt.BoltType = premeasureBoltCopy.BoltType;
            if (CurrentBolt.Material == Materials.NotSelected) CurrentBolt.Material = premeasureBoltCopy.Material;
            CurrentBolt.ApxLength = premeasureBoltCopy.ApxLength;

            if (string.IsNullOrWhiteSpace(CurrentBolt.Flange)) CurrentBolt.Flange = premeasureBoltCopy.Flange;
            if (string.IsNullOrWhiteSpace(CurrentBolt.NrWashers)) CurrentBolt.NrWashers = premeasureBoltCopy.NrWashers;
            if (string.IsNullOrWhiteSpace(CurrentBolt.SpringConstant)) CurrentBolt.SpringConstant = premeasureBoltCopy.SpringConstant;

            CurrentBolt.ProductionBatch = premeasureBoltCopy.ProductionBatch;
            CurrentBolt.SupplierName = premeasureBoltCopy.SupplierName;

            CurrentBolt.Correction = premeasureBoltCopy.Correction;
            CurrentBolt.Delay = premeasureBoltCopy.Delay;
            CurrentBolt.Range = premeasureBoltCopy.Range;
            CurrentBolt.Elongations = premeasureBoltCopy.Elongations;
            CurrentBolt.AddReferenceGraph(premeasureBoltCopy.ReferenceGraph);
            CurrentBolt.Gain = premeasureBoltCopy.Gain;

            // The repository entry itself, not the clone, is marked used and saved, so a later
            // scan of this tag is reported as already used.
            premeasureBolt.UsedInGroup = true;
            _premeasureRepository.SaveLocally();

            Bolts = new ObservableCollection<Bolt>(Bolts.OrderBy(b => b.HasTag).ThenBy(b => b.BoltNumber));
            CurrentBolt = Bolts.FirstOrDefault(b => !b.HasTag);
            _lastTag = code;
            // Returns true only after Exit has run, which tells the caller not to restart
            // scanning.
            if (CurrentBolt == null)
            {
                RaiseVersionOfProjectWithLastTag();
                _projectsService.SaveAll();
                Exit();
                return true;
            }
            return false;
        }
        
        private void Retag(string code)
        {
            // If the retag project is not found, the tag is still replaced and saved, just without
            // raising the version.
            Project project = _projectsService.Projects.SingleOrDefault(p => p.Id == _retagProjectId);
            if(project != null) project.Version++;
            _retagBolt.Tag = code;
            _projectsService.SaveAll();
        }

        /// <summary>
        /// SingleOrDefault throws if two projects hold the last tag.
        /// </summary>
        private void RaiseVersionOfProjectWithLastTag()
        {
            Project projectWithBolt = _projectsService.Projects.SingleOrDefault(p => p.BoltDescendants.Any(b => b.Tag == _lastTag));
            // No matching project leaves every version unchanged.
            if(projectWithBolt != null) projectWithBolt.Version++;
        }

        private void RaiseBackCommand()
        {
            // Clearing the code makes Exit return without a measurement payload, except in
            // highlight mode, which Exit checks first and which then publishes a null code.
            _codeForMeasurement = null;
            // Tags given before leaving early are kept; a full round saves when the last is given.
            // Only tagging offers untagged bolts, so a tagged one among them was tagged here.
            if (Bolts.Any(b => b.HasTag))
            {
                RaiseVersionOfProjectWithLastTag();
            }
            // Saving happens even when no tag was given.
            _projectsService.SaveAll();
            Exit();
        }

        /// <summary>
        /// Scanning is cancelled and the subscriptions removed before state is reset, so no
        /// further scan reaches the handler during navigation.
        /// </summary>
        private void Exit()
        {
            _scanTagService.CancelScan();
            _eventAggregator.GetEvent<TagReceivedEvent>().Unsubscribe(_tagReceivedEventToken);
            _eventAggregator.GetEvent<CouldNotConnectRFIDEvent>().Unsubscribe(RaiseCouldNotConnectRFIDEvent);
            _retagBolt = null;
            _retagProjectId = Guid.Empty;
            Message = null;
            ScanForMeasure = false;
            BoltExists = false;
            NoOverview = false;
            // Cleared because OnNavigatedTo appends to this collection rather than replacing it.
            Bolts.Clear();
            if (_scanAndHighLight)
            {
                _scanAndHighLight = false;
                ApplicationCommands.NavigateCommand.Execute("MeasuringView");
                // Navigation is requested first, and then the scanned code is published for
                // highlighting.
                _eventAggregator.GetEvent<TagForHighlightReceivedEvent>().Publish(_codeForMeasurement);
            }
            else if(string.IsNullOrEmpty(_codeForMeasurement))
            {
                _codeForMeasurement = null;
                ApplicationCommands.NavigateCommand.Execute("MeasuringView");
            }
            else
            {
                MeasuringNavigationContainer navigationContainer = new MeasuringNavigationContainer();
                navigationContainer.CodeForMeasurement = _codeForMeasurement;
                if (_returnToGroup != null)
                {
                    navigationContainer.ProjectGroup = _returnToGroup;
                }
                ApplicationCommands.NavigateWithPayloadCommand.Execute(new Tuple<string, INavigationPayload>("MeasuringView", navigationContainer));
            }
        }

        private void RaiseCouldNotConnectRFIDEvent(Exception obj)
        {
            // The message stays until Exit clears it.
            Message = "Could not connect to RFID pen";
            NoOverview = true;
        }


        #endregion

        #region Methods

        /// <summary>
        /// Subscriptions are made on every arrival and removed in Exit.
        /// _returnToGroup and the code are cleared so a previous visit's group or measure scan is not
        /// reused.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            _tagReceivedEventToken = _eventAggregator.GetEvent<TagReceivedEvent>()
                .Subscribe(TagReceivedEventHandler);
            _eventAggregator.GetEvent<CouldNotConnectRFIDEvent>().Subscribe(RaiseCouldNotConnectRFIDEvent);
            _returnToGroup = null;
            _codeForMeasurement = null;
            // A payload that is missing or of another type throws ArgumentException.
            ScanTagsContainer scanTagsContainer = navigationContext.Parameters[NavigationParameterNames.Payload] as ScanTagsContainer;
            if (scanTagsContainer == null) throw new ArgumentException("ScanTagsContainer is empty");
            Title = "SCAN TAG";
            _scanTagService.StartScan();
            // Mode precedence is measure, then highlight, then ScanAll and retag. The last two can
            // both apply, and retag then overrides the title.
            if (scanTagsContainer.ScanForMeasure)
            {
                SubTitle = !string.IsNullOrWhiteSpace(scanTagsContainer.LastCapturedBolt) ? "Last captured bolt was " + scanTagsContainer.LastCapturedBolt : string.Empty; 
                ScanForMeasure = true;
                NoOverview = true;
            }
            else if (scanTagsContainer.ScanAndHighLight)
            {
                _scanAndHighLight = true;
                NoOverview = true;
            }
            else
            {
                if (scanTagsContainer.ScanAll)
                {
                    // Appends to the current list; Exit clears it on leaving.
                    Bolts.AddRange(scanTagsContainer.Bolts);
                    _returnToGroup = scanTagsContainer.ReturnToGroup;
                    // The first bolt in the given order becomes current; the list is not sorted
                    // until the first tag is assigned.
                    CurrentBolt = Bolts.FirstOrDefault();
                    Title = "SCAN TAGS";
                }

                if (scanTagsContainer.RetagBolt != null)
                {
                    _retagBolt = scanTagsContainer.RetagBolt;
                    _retagProjectId = scanTagsContainer.RetagProjectId;
                    Title = "Retagging";
                    // The bolt's present tag is shown as the one being replaced.
                    SubTitle = "Scan the new tag for " + _retagBolt.BoltDisplayName + " that will replace " + _retagBolt.Tag;
                    NoOverview = true;
                }
            }
        }

        #endregion
    }
}
