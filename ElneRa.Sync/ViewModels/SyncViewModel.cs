/*
 * Drives the sync screen, which reconciles the local project list with a cloud service for one
 * site and, when enabled, reconciles local premeasurement records with an external repository.
 * OnNavigatedTo resets the screen, starts the premeasurement pass on the thread pool and loads the
 * sites; with exactly one site, an assessment runs at once. The assessment returns a per-project
 * state that both sync commands read. Each sync command then runs on its own thread and ends by
 * going home. Work on those threads is passed to the UI dispatcher whenever it touches the project
 * list, events or dialogs.
 */
using AutoMapper;
using ElneRa.Core;
using ElneRa.Core.Cloud;
using ElneRa.Core.Events;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ElneRa.Sync.ViewModels
{
    public class SyncViewModel : Core.Models.ViewModelBase
    {
        private readonly IApiService apiService;
        private readonly IProjectsService projectsService;
        private readonly IMapper autoMapper;
        private readonly IDialogService dialogService;
        private readonly ISyncHelper syncHelper;
        private readonly ISettingsService settingsService;
        private readonly IEventAggregator eventAggregator;
        private readonly IPremeasureRepository _premeasureRepository;
        /// <summary>
        /// OnNavigatedTo sets this to 20, the assessment to 21 and either sync command to 22.
        /// </summary>
        private int _step;
        public int Step
        {
            get { return _step; }
            set { SetProperty(ref _step, value); }
        }

        private int _localCount;
        public int LocalCount
        {
            get { return _localCount; }
            set { SetProperty(ref _localCount, value); }
        }
        private int _externalCount;
        public int ExternalCount
        {
            get { return _externalCount; }
            set { SetProperty(ref _externalCount, value); }
        }

        private bool _hasLocalChanges;
        public bool HasLocalChanges
        {
            get { return _hasLocalChanges; }
            set { SetProperty(ref _hasLocalChanges, value); }
        }
        private bool _hasCloudChanges;
        public bool HasCloudChanges
        {
            get { return _hasCloudChanges; }
            set { SetProperty(ref _hasCloudChanges, value); }
        }

        private ObservableCollection<SiteDto> _sites = new ObservableCollection<SiteDto>();
        public ObservableCollection<SiteDto> Sites
        {
            get { return _sites; }
            set { SetProperty(ref _sites, value); }
        }

        /// <summary>
        /// Each entry's State decides the work: Server entries are downloaded, Local entries are
        /// uploaded, and Conflict entries are taken by both directions.
        /// </summary>
        private ObservableCollection<SyncInfo> _assessments = new ObservableCollection<SyncInfo>();
        public ObservableCollection<SyncInfo> Assessments
        {
            get { return _assessments; }
            set { SetProperty(ref _assessments, value); }
        }

        private int _NotSyncedCount;
        public int NotSyncedCount
        {
            get { return _NotSyncedCount; }
            set { SetProperty(ref _NotSyncedCount, value); }
        }
        /// <summary>
        /// Set only to true by the assessment; OnNavigatedTo is the only place that sets it back to
        /// false.
        /// </summary>
        private bool _canSyncDown;
        public bool CanSyncDown
        {
            get { return _canSyncDown; }
            set { SetProperty(ref _canSyncDown, value); }
        }
        private bool _canSyncUp;
        public bool CanSyncUp
        {
            get { return _canSyncUp; }
            set { SetProperty(ref _canSyncUp, value); }
        }
        /// <summary>
        /// SyncProjects writes this field directly when there is a single site, so no change
        /// notification is raised for SelectedSite in that case.
        /// </summary>
        private SiteDto selectedSite;
        public SiteDto SelectedSite
        {
            get { return selectedSite; }
            set
            {
                SetProperty(ref selectedSite, value);
            }
        }

        public bool _assessing;
        public bool Assessing
        {
            get { return _assessing; }
            set { SetProperty(ref _assessing, value); }
        }
        public bool _Syncing;
        public bool Syncing
        {
            get { return _Syncing; }
            set { SetProperty(ref _Syncing, value); }
        }

        /// <summary>
        /// Filled with 1 to N during a sync, where N is the value written to ProgressBarMax.
        /// </summary>
        public int _ProgressBarValue;
        public int ProgressBarValue
        {
            get { return _ProgressBarValue; }
            set { SetProperty(ref _ProgressBarValue, value); }
        }
        public int _ProgressBarMax;
        public int ProgressBarMax
        {
            get { return _ProgressBarMax; }
            set { SetProperty(ref _ProgressBarMax, value); }
        }

        /// <summary>
        /// Filled from several Task.Run workers at once, hence a concurrent bag; emptied when a
        /// download starts, so an earlier download on this instance is not added again.
        /// </summary>
        ConcurrentBag<Core.Models.Project> _downloads = new ConcurrentBag<Core.Models.Project>();

        /// <summary>
        /// Static, so it is shared by every instance; SyncDownWork resets it to 0 under lockObj
        /// before starting its download tasks.
        /// </summary>
        private static int COUNTER = 0;

        private static object lockObj = new object();

        /// <summary>
        /// Hands out 1, 2, 3... across all instances under a lock, so parallel download tasks each
        /// get a distinct progress number; each sync down starts again from 1.
        /// </summary>
        public static int GetNextValue()
        {
            int result;
            lock (lockObj)
            {
                result = ++COUNTER;
            }

            return result;
        }

        public SyncViewModel(
            IApplicationCommands applicationCommands,
            IPremeasureRepository premeasureRepository,
            IApiService apiService,
            IProjectsService projectsService,
            IMapper autoMapper,
            IDialogService dialogService,
            ISyncHelper syncHelper,
            ISettingsService settingsService,
            IEventAggregator eventAggregator
            ) :
            base(applicationCommands)
        {
            this.apiService = apiService;
            this.projectsService = projectsService;
            this.autoMapper = autoMapper;
            this.dialogService = dialogService;
            this.syncHelper = syncHelper;
            this.settingsService = settingsService;
            this.eventAggregator = eventAggregator;
            _premeasureRepository = premeasureRepository;
        }
        /// <summary>
        /// Each read of these properties builds a new DelegateCommand around the same handler.
        /// </summary>
        public DelegateCommand CancelCommand => new DelegateCommand(base.GoHome);
        public DelegateCommand AssessProjectsCommand => new DelegateCommand(RaiseAssessProjectsCommand);
        public DelegateCommand SyncUpProjectsCommand => new DelegateCommand(RaiseSyncUpProjectsCommand);
        public DelegateCommand SyncDownProjectsCommand => new DelegateCommand(RaiseSyncDownProjectsCommand);

        /// <summary>
        /// Ensuring the external repository have the same measurments as the local one (Assumption: Local Bolt tag list that not used in groups is actual measurements that should not be on the server) 
        /// Also the external repo continues to exists out of this context , so on startup we must assume that groups have been compiled so we can find used bolts to archive
        /// </summary>
        private void PremeasurementsSync()
        {
            try
            {
                // When the setting is off, the method does nothing and publishes no event.
                if (settingsService.PremeasurementSyncEnabled)
                {
                    // Events are published on the UI dispatcher because this method runs on a
                    // thread-pool thread started from OnNavigatedTo.
                    Application.Current.Dispatcher.Invoke(() => eventAggregator.GetEvent<PremeasureSyncingStartEvent>().Publish());

                    var stopWatch = new Stopwatch();
                    stopWatch.Start();

                    var external = _premeasureRepository.GetKeysInExternalRepo().ToList();
                    // The local set is used as a list, because pulled records are appended to it
                    // further down before SaveLocally.
                    var local = _premeasureRepository.GetAllLocally();

                    // Captured before any pull, so records pulled in this pass are never archived
                    // in the same pass.
                    var measurementsUsed = local.Where(b => b.UsedInGroup).ToList();

                    // Except compares tags as sets. For example, local tags A, B, C and external
                    // B, D give A and C to push and D to pull.
                    var localOnlyKeys = local.Select(b => b.Tag).Except(external).ToArray();

                    var externalOnlyKeys = external.Except(local.Select(b => b.Tag)).ToArray();

                    // Single throws if two local records share a tag; that exception goes to the
                    // catch below.
                    var upSyncEntities = localOnlyKeys
                        .Select(key => local.Single(b => b.Tag == key))
                        .Select(b => new PremeasurementEntity(b))
                        .ToArray();

                    if (upSyncEntities.Any())
                    {
                        Logger.LogInfo($"Found {upSyncEntities.Count()} local keys to push to repo");

                        var errors = _premeasureRepository.PushToExternal(upSyncEntities);

                        // Push errors do not stop the method: the pull and archive steps still
                        // run, and the stop event is published after the error event.
                        if (errors.Any())
                        {
                            foreach (var err in errors)
                            {
                                Logger.Log("Repo sync error" + err);
                                MessageBox.Show(err);
                            }
                            Logger.Log("Repo sync error local keys " + String.Join(",", localOnlyKeys));
                            Logger.Log("Repo sync error external keys " + String.Join(",", externalOnlyKeys));
                            Application.Current.Dispatcher.Invoke(() => eventAggregator.GetEvent<PremeasureSyncingErrorEvent>().Publish());
                        }
                    }


                    if (externalOnlyKeys.Any())
                    {
                        Logger.LogInfo($"Found {externalOnlyKeys.Count()} external keys to pull down to local");

                        var newBolts = _premeasureRepository.GetBoltsFromExternal(externalOnlyKeys);

                        local.AddRange(newBolts);
                        _premeasureRepository.SaveLocally();
                    }

                    // Archives local records marked UsedInGroup.
                    if (measurementsUsed.Any())
                    {
                        Logger.LogInfo($"Found {measurementsUsed.Count()} tags used locally and can be archived");
                        _premeasureRepository.MoveUsedBoltIntoArchive(measurementsUsed);
                    }

                    stopWatch.Stop();
                    Logger.LogInfo($"Did a repo sync and it took {stopWatch.ElapsedMilliseconds} ms");

                    Application.Current.Dispatcher.Invoke(() => eventAggregator.GetEvent<PremeasureSyncingStopEvent>().Publish());
                }
            }
            catch (Exception e)
            {
                // The error event and message are shown, then the exception is rethrown into the
                // Task returned by Task.Run.
                Application.Current.Dispatcher.Invoke(() => eventAggregator.GetEvent<PremeasureSyncingErrorEvent>().Publish());
                MessageBox.Show(e.Message);
                Logger.Log(e);
                throw;
            }
        }
        /// <summary>
        /// Async void, so OnNavigatedTo does not wait for it. HTTP and API failures become error
        /// dialogs, and other exceptions are not caught here.
        /// </summary>
        private async void SyncProjects()
        {
            try
            {
                var sites = await apiService.GetSitesAsync();

                // With no sites, an info dialog is shown and Sites keeps the empty collection set
                // by OnNavigatedTo.
                if (!sites.Any())
                {
                    var parameters = new DialogParameters();
                    parameters.Add("Text", "No sites found. Perhaps your user is not associated to any?");
                    dialogService.ShowDialog("InfoDialog", parameters, null);
                    return;
                }

                // With exactly one site, it is chosen and assessed at once. With more sites, no
                // assessment starts here.
                if (sites.Count == 1)
                {
                    selectedSite = sites.First();
                    // The assessment runs synchronously until it awaits the service, so Step and
                    // Assessing change before Sites is assigned below.
                    RaiseAssessProjectsCommand();
                }

                Sites = new ObservableCollection<SiteDto>(sites);
            }
            catch (HttpRequestException e)
            {
                Logger.Log(e);
                var message = $"An error occurred when talking to the server: {e.Message}";

                // The inner exception's message replaces the outer one when present.
                if (e.InnerException != null)
                {
                    message = $"An error occurred when talking to the server: {e.InnerException.Message}";
                }

                var parameters = new DialogParameters();
                parameters.Add("Text", message);
                dialogService.ShowDialog("ErrorDialog", parameters, null);
            }
            catch (ApiException apie)
            {
                Logger.Log(apie);
                var message = $"An error occurred when talking to the server {apie.Response}";

                // Both 401 and 403 show the same sign-in text. Every other status shows the
                // response.
                if (apie.StatusCode == 401)
                {
                    message = $"You are not authorized.Check your roles and perhaps try logging out and in again could help (The lock icon near the clock)";
                }

                if (apie.StatusCode == 403)
                {
                    message = $"You are not authorized.Check your roles and perhaps try logging out and in again could help (The lock icon near the clock)";
                }

                var parameters = new DialogParameters();
                parameters.Add("Text", message);
                dialogService.ShowDialog("ErrorDialog", parameters, null);
            }
        }
        /// <summary>
        /// Sends the local projects for the selected site to the service and stores the returned
        /// state of each project. Only ApiException and HttpRequestException are turned into a
        /// dialog here.
        /// </summary>
        private async void RaiseAssessProjectsCommand()
        {
            Step = 21;
            Assessing = true;
            // Projects with an empty SiteId have no site yet, so they are included for any site.
            // Projects marked LocalOnly are never sent.
            var ourProjects = projectsService.Projects.Where(p => (p.SiteId == selectedSite.Id || p.SiteId == Guid.Empty) && !p.LocalOnly);
            var cloudProjects = autoMapper.Map<IEnumerable<Core.Cloud.Project>>(ourProjects);
            try
            {
                Assessments = new ObservableCollection<SyncInfo>(await apiService.Assess(selectedSite.Id, cloudProjects));
                // Conflict entries enable neither flag, although both sync directions include
                // them.
                if (Assessments.Any(a => a.State == State.Server))
                {
                    CanSyncDown = true;
                }
                if (Assessments.Any(a => a.State == State.Local))
                {
                    CanSyncUp = true;
                }
                Assessing = false;
            }
            catch (Exception e) when (e is ApiException || e is HttpRequestException)
            {
                Assessing = false;
                var parameters = new DialogParameters();
                parameters.Add("Text", e.Message);
                dialogService.ShowDialog("ErrorDialog", parameters, null);
            }
        }
        private void RaiseSyncDownProjectsCommand()
        {
            Step = 22;
            Syncing = true;
            // The sync runs on a dedicated thread so the UI stays responsive; SyncDownWork is
            // async void, so the thread ends at its first await.
            var thread = new Thread(SyncDownWork);
            thread.Start();
        }
        /// <summary>
        /// Replaces every Server or Conflict project in the local list with the cloud copy. The
        /// local copies are removed and saved first, then the cloud copies are downloaded in
        /// parallel and added in one batch.
        /// </summary>
        private async void SyncDownWork()
        {
            var removed = new List<Core.Models.Project>();
            try
            {
                _downloads.Clear();
                lock (lockObj) COUNTER = 0;
                var toDownload = Assessments.Where(a => a.State == State.Conflict || a.State == State.Server).Select(p => p.ProjectId).ToArray();
                var toRemove = Assessments.Where(a => a.State == State.Conflict || a.State == State.Server).Select(p => p.ProjectId).ToArray();

                await Application.Current.Dispatcher.InvokeAsync(() => ProgressBarMax = toDownload.Count());

                // Removal from the service's list happens on the dispatcher, and the removed items
                // are remembered so the catch can restore them.
                foreach (var id in toRemove)
                {
                    var projects = projectsService.Projects.Where(p => p.Id == id).ToArray();
                    if (projects.Any())
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            foreach (var project in projects)
                            {
                                projectsService.Projects.Remove(project);
                            }
                        });
                        removed.AddRange(projects);
                    }
                }

                // Saved after removal; a failed download puts the removed projects back in the
                // catch below.
                if (toRemove.Any()) Application.Current.Dispatcher.Invoke(() => projectsService.SaveAll());

                var tasks = new List<Task>();
                foreach (var guid in toDownload)
                {
                    // Each project is fetched in its own task, blocking on the API call. For
                    // example, 4 ids start 4 tasks, and each one adds its mapped projects to the
                    // bag.
                    tasks.Add(Task.Run(() =>
                    {
                        var stopWatch = new Stopwatch();
                        stopWatch.Start();
                        var projects = apiService.GetProjectsById(new[] { guid }).GetAwaiter().GetResult();
                        stopWatch.Stop();
                        // Using the Local Mapping to be in control with model versions from cloud
                        IEnumerable<Core.Models.Project> mappedProjects = autoMapper.Map<IEnumerable<Core.Cloud.Project>, IEnumerable<Core.Models.Project>>(projects);
                        Debug.WriteLine(stopWatch.ElapsedMilliseconds);
                        foreach (var structuredProject in mappedProjects)
                        {
                            // Cloud copies are stamped with the selected site's name after
                            // mapping.
                            structuredProject.SiteName = selectedSite.Name;
                            Debug.WriteLine("dis " + structuredProject.ProjectName);
                            _downloads.Add(structuredProject);
                        }

                        var cnt = GetNextValue();

                        Debug.WriteLine($"dis {cnt}");

                        // Not awaited, so progress updates may apply out of order; the first task
                        // to finish reports 1.
                        Application.Current.Dispatcher.InvokeAsync(() => ProgressBarValue = cnt);
                    }));
                }
                // If any task throws, this await rethrows and the catch restores the removed
                // projects.
                await Task.WhenAll(tasks.ToArray());

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Parallel tasks add to the bag in any order, so DisplayOrder is used to
                    // restore a stable order before the projects are added and saved.
                    var ordered = _downloads.OrderBy(p => p.DisplayOrder);
                    projectsService.Projects.AddRange(ordered);
                    projectsService.SaveAll();
                });
                // Set here from the worker thread, not through the dispatcher.
                Assessing = false;
            }
            catch (Exception e)
            {
                Logger.Log(e);
                // Puts back the projects removed above and saves, so a failed download does not
                // leave them missing.
                if (removed.Any()) Application.Current.Dispatcher.Invoke(() => { projectsService.Projects.AddRange(removed); projectsService.SaveAll(); });
                await Application.Current.Dispatcher.InvokeAsync(() => MessageBox.Show(e.Message ?? ""));
            }
            // Runs after success or failure, so the screen always returns home.
            await Application.Current.Dispatcher.InvokeAsync(() => GoHome());
        }
        private void RaiseSyncUpProjectsCommand()
        {
            Step = 22;
            Syncing = true;
            var thread = new Thread(SyncUpWork);
            thread.Start();
        }
        /// <summary>
        /// Uploads every Local or Conflict project to the selected site, one project at a time. The
        /// projects are prepared in place first, then each upload is followed by the images of its
        /// main groups.
        /// </summary>
        private async void SyncUpWork()
        {
            try
            {
                // A deferred query over Assessments; it is evaluated again for each project
                // checked on the next line.
                var toUpload = Assessments.Where(a => a.State == State.Conflict || a.State == State.Local).Select(s => s.ProjectId);
                var projects = projectsService.Projects.ToList().Where(p => toUpload.Any(id => p.Id == id)).ToArray();

                // Uploaded projects are renumbered from 0 in list order; for example, three
                // projects get DisplayOrder 0, 1 and 2.
                var displayOrder = 0;
                foreach (var project in projects)
                {
                    // Ensure site is same
                    project.SiteId = selectedSite.Id;
                    project.SiteName = selectedSite.Name;
                    project.DisplayOrder = displayOrder;
                    var order = 0;

                    foreach (var group in project.MainGroups)
                    {
                        // Each main group is prepared with its project id, its own id and its
                        // position, counting from 0 within the project.
                        syncHelper.ReadyStructureForSync(group, project.Id, group.Id, order);
                        // The parent link is cleared after preparation.
                        group.ParentReference = null;
                        order++;
                    }
                    displayOrder++;
                }

                // Using the Local Mapping to be in control with model versions that are prone to change
                var mappedProjects = autoMapper.Map<IEnumerable<Core.Cloud.Project>>(projects);

                // ProgressBarMax is the number of mapped projects. With three projects, the bar
                // moves through 1, 2 and 3 of 3.
                await Application.Current.Dispatcher.BeginInvoke(new Action(() => ProgressBarMax = mappedProjects.Count()));

                var cnt = 0;

                foreach (var p in mappedProjects)
                {
                    // Blocks until this project is uploaded before its images are sent, so the
                    // uploads stay one at a time.
                    apiService.Upload(selectedSite.Id, new[] { p }).Wait();

                    // Images are taken from the mapped cloud groups, not from the local ones.
                    foreach (var g in p.MainGroups)
                    {
                        await syncHelper.UploadLocalImagesAsync(g);
                    }

                    cnt++;
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() => ProgressBarValue = cnt));
                }

                // Local copies are stamped with the current time only after every upload has
                // succeeded; a failure skips this step and the save.
                foreach (var project in projects)
                {
                    project.ModifiedDate = DateTimeOffset.Now;
                }

                // Called on the worker thread, unlike the saves in SyncDownWork, which go through
                // the dispatcher.
                projectsService.SaveAll();
            }
            catch (Exception e)
            {
                Logger.Log(e);
                await Application.Current.Dispatcher.InvokeAsync(() => MessageBox.Show(e.Message ?? ""));
            }
            // As in SyncDownWork, the screen returns home after success or failure.
            await Application.Current.Dispatcher.InvokeAsync(() => GoHome());
        }
        /// <summary>
        /// Each visit starts from a clean state: flags off, empty lists, Step 20. Both background
        /// passes then start without being awaited.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            ProgressBarValue = 0;
            Syncing = false;
            Assessing = false;
            Step = 20;
            CanSyncDown = false;
            CanSyncUp = false;
            Sites = new ObservableCollection<SiteDto>();
            Assessments = new ObservableCollection<SyncInfo>();
            // The premeasurement pass runs in parallel with the site loading and shows its own
            // progress through the published events.
            Task.Run(PremeasurementsSync);
            SyncProjects();
        }
    }
}
