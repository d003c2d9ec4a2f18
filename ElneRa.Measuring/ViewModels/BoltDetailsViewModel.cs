/*
 * Shows one bolt's elongation readings and lets the user select either a measurement or a
 * reference, then view it, delete it, edit the containing project or go back. OnNavigatedTo takes
 * the bolt from the navigation payload and finds its project. When online, it swaps each reading's
 * audit string for a user name looked up through the API, then publishes the breadcrumb. The two
 * selection properties exclude each other, and CanDelete, CanView and CanManage all follow from
 * whether either one is set. Deleting removes the reading from the bolt, raises the project
 * version and saves all projects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElneRa.Core;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using ElneRa.Measuring.Navigation;
using ElneRa.Measuring.Views;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace ElneRa.Measuring.ViewModels
{
    public class BoltDetailsViewModel : ViewModelBase
    {
        private readonly IProjectsService _projectsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IApiService _apiService;
        private Bolt bolt;
        private Elongation _SelectedMeasurement;
        private Elongation _SelectedReference;
        private Project _containingProject;
        private ProjectGroup _containingProjectGroup;
        private bool _CanDelete;

        public Bolt Bolt
        {
            get { return bolt; }
            set { SetProperty(ref bolt, value); }
        }

        public Elongation SelectedMeasurement
        {
            get => _SelectedMeasurement;
            set
            {
                SetProperty(ref _SelectedMeasurement, value);
                // CanDelete is set true first and only reset to false below when both selections
                // are null, so it ends true whenever either one is set.
                CanDelete = true;

                if (value != null)
                {
                    // Clearing the reference re-enters its setter, which sees this measurement
                    // still set and so leaves CanDelete true; the two selections are never both
                    // non-null.
                    SelectedReference = null;
                }

                if (value == null && SelectedReference == null)
                {
                    CanDelete = false;
                }

                // CanView and CanManage are computed from the fields, so they need explicit change
                // notifications here.
                RaisePropertyChanged(nameof(CanView));
                RaisePropertyChanged(nameof(CanManage));
                
            }
        }

        public Elongation SelectedReference
        {
            get => _SelectedReference;
            set
            {
                SetProperty(ref _SelectedReference, value);
                CanDelete = true;
                if (value != null)
                {
                    // Mirror of the rule in SelectedMeasurement.
                    SelectedMeasurement = null;
                }

                if (value == null && SelectedMeasurement == null)
                {
                    CanDelete = false;
                }

                RaisePropertyChanged(nameof(CanView));
                RaisePropertyChanged(nameof(CanManage));

            }
        }

        public Project ContainingProject
        {
            get => _containingProject;
            set => SetProperty(ref _containingProject, value);
        }

        public ProjectGroup ContainingProjectGroup
        {
            get => _containingProjectGroup;
            set => SetProperty(ref _containingProjectGroup, value);
        }

        public bool CanDelete
        {
            get { return _CanDelete; }
            set { SetProperty(ref _CanDelete, value); }
        }



        /// <summary>
        /// Both properties use the same condition, so they are always equal.
        /// </summary>
        public bool CanView => _SelectedMeasurement != null || _SelectedReference != null;
        public bool CanManage => _SelectedMeasurement != null || _SelectedReference != null;

        /// <summary>
        /// Each get builds a new DelegateCommand with no can-execute predicate.
        /// </summary>
        public DelegateCommand EditProjectCommand => new DelegateCommand(RaiseEditProjectCommand);
        public DelegateCommand ViewMeasurementCommand => new DelegateCommand(RaiseViewMeasurementCommand);
        public DelegateCommand DeleteCommand => new DelegateCommand(RaiseDeleteCommand);
        public DelegateCommand BackCommand => new DelegateCommand(RaiseBackCommand);


        private void RaiseBackCommand()
        {
            ApplicationCommands.NavigateWithPayloadCommand.Execute(new Tuple<string, INavigationPayload>(nameof(MeasuringView), null ));
        }

        private void RaiseDeleteCommand()
        {
            // Only one selection can be set at a time, so at most one of these two branches runs.
            if (SelectedMeasurement != null)
            {
                bolt.Elongations.Remove(SelectedMeasurement);
                SelectedMeasurement = null;

            }

            if (SelectedReference != null)
            {
                bolt.Elongations.Remove(SelectedReference);
                bolt.AddReferenceGraph(null);
                SelectedReference = null;
            }

            // The project version is raised before SaveAll so the change is saved with the new
            // version; if no project matches, the save still runs.
            var p = _projectsService.GetProjectFromId(bolt.ProjectReference);
            if (p != null) p.Version++;
            _projectsService.SaveAll();
            // The Bolt reference itself has not changed, so SetProperty would not notify; this
            // raise makes bindings re-read its readings.
            RaisePropertyChanged("Bolt");
            CanDelete = false;
        }

        private void RaiseViewMeasurementCommand()
        {
            var payload = new CaptureNavigationContainer();

            // With neither selection set, Measurement keeps its default and only the bolt is
            // passed on.
            if (SelectedMeasurement == null && SelectedReference != null)
            {
                payload.Measurement = SelectedReference;
            }

            if (SelectedMeasurement != null && SelectedReference == null)
            {
                payload.Measurement = SelectedMeasurement;
            }

            payload.Bolt = Bolt;
            ApplicationCommands.NavigateWithPayloadCommand.Execute(new Tuple<string, INavigationPayload>(nameof(CaptureView), payload));
        }

        private void RaiseEditProjectCommand()
        {
            // ContainingProject is only assigned in OnNavigatedTo, so before navigation the pop-up
            // would get a null project.
            var payload = new ProjectViewNavigationContainer(ContainingProject, true, "ProjectsView");
            ApplicationCommands.PopUpCommand.Execute(new Tuple<string, INavigationPayload>("ProjectView",payload));
        }

        public BoltDetailsViewModel(IApplicationCommands applicationCommands, IProjectsService projectsService, IEventAggregator eventAggregator, IApiService apiService) : base(applicationCommands)
        {
            _projectsService = projectsService;
            _eventAggregator = eventAggregator;
            _apiService = apiService;
        }
        
         /// <summary>
         /// async void: the bolt and its containing project are assigned before the await, but the
         /// breadcrumb is only set after user lookups finish; a failed lookup leaves the names as
         /// they were.
         /// </summary>
         public override async void OnNavigatedTo(NavigationContext navigationContext)
         {
             base.OnNavigatedTo(navigationContext);
             var container = navigationContext.Parameters[NavigationParameterNames.Payload] as BoltDetailsNavigationContainer;
             // Without a BoltDetailsNavigationContainer payload this returns early, keeping the
             // previous bolt and publishing no breadcrumb.
             if (container == null) return;
             Bolt = container.SelectedBolt;
             ContainingProject = _projectsService.GetProjectFromId(Bolt.ProjectReference);
             // Caches one resolved name per distinct audit string, so readings that share an audit
             // string cause only one API call.
             var dic = new Dictionary<string,string>();
             // When the connectivity check fails, lookups are skipped and readings keep whatever
             // AuditInfoClear they already had.
             if (ConnectivityService.DoWeHaveInternetConnection(1000))
             {
                 try
                 {
                     await PopulateAuditInfo(dic);
                 }
                 catch (Exception e)
                 {
                     Logger.Log("Could not look up the users of the readings", e);
                 }
             }


             // Raised after the lookups so bindings pick up the AuditInfoClear values written into
             // the readings.
             RaisePropertyChanged(nameof(Bolt));
             SetBreadcrumb();
         }

         /// <summary>
         /// Fills AuditInfoClear on every reading that has an AuditInfo. Strings starting with
         /// "auth0" are cut at the first comma and the first part is sent to GetUserInfo, with the
         /// reply cached under the full string; for example "auth0abc,extra" sends "auth0abc".
         /// Other strings are used as they are. An exception from GetUserInfo stops the loop, so
         /// earlier readings keep their new names and later ones keep their old ones.
         /// </summary>
         private async Task PopulateAuditInfo(Dictionary<string, string> dic)
         {
             foreach (var elongation in bolt.Elongations)
             {
                 if (elongation.AuditInfo!=null && !dic.ContainsKey(elongation.AuditInfo))
                 {
                     if (elongation.AuditInfo.StartsWith("auth0"))
                     {
                         var auth0Key = elongation.AuditInfo.Split(',').First();
                         var info = await _apiService.GetUserInfo(auth0Key);

                         dic.Add(elongation.AuditInfo, info);
                     }
                     else
                     {
                         dic.Add(elongation.AuditInfo, elongation.AuditInfo);
                     }


                 }
                 if (elongation.AuditInfo!=null)
                     elongation.AuditInfoClear = dic[elongation.AuditInfo];
             }


         }

         /// <summary>
         /// Publishes a BreadCrumbInfo with only the bolt set.
         /// </summary>
         private void SetBreadcrumb()
         {
             var bc = new BreadCrumbInfo();
             bc.Bolt = Bolt;
             _eventAggregator.GetEvent<Core.Events.ShowBreadcrumbEvent>().Publish(bc);
         }
    }
}
