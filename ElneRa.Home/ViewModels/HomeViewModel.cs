/*
 * Backs the home screen: it holds the button captions and the sync and pre-measure flags the view
 * binds to, and turns each button command into a navigation or pop-up request through application
 * commands resolved from the service locator. The constructor fixes the captions, reads the
 * pre-measure setting, enables sync only when the connectivity check succeeds, and subscribes to
 * offline-login and logout events that later switch sync off and on. Settings and projects replace
 * the current view, while sync and start measuring open pop-ups.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using ElneRa.Core;
using ElneRa.Core.Events;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using CommonServiceLocator;
using System;
using System.Collections.ObjectModel;

namespace ElneRa.Home.ViewModels
{
    public class HomeViewModel : BindableBase
    {
        private string _measureLabel;
        private string _syncLabel;
        private string _projectsLabel;
        private string _settingsLabel;
        /// <summary>
        /// False until the constructor's connectivity check passes; afterwards it is changed only
        /// by the offline-login and logout events.
        /// </summary>
        private bool _canSync;
        private Boolean _preMeasure;
        public string MeasureLabel
        {
            get { return _measureLabel; }
            set { SetProperty(ref _measureLabel, value); }
        }
        public string SyncLabel
        {
            get { return _syncLabel; }
            set { SetProperty(ref _syncLabel, value); }
        }

        public string ProjectsLabel
        {
            get { return _projectsLabel; }
            set { SetProperty(ref _projectsLabel, value); }
        }

        public string SettingsLabel
        {
            get { return _settingsLabel; }
            set { SetProperty(ref _settingsLabel, value); }
        }


        public bool CanSync
        {
            get { return _canSync; }
            set { SetProperty(ref _canSync, value); }
        }

        public bool PreMeasure
        {

            get { return _preMeasure; }
            set { SetProperty(ref _preMeasure, value); }
        }

        /// <summary>
        /// Services are pulled from the service locator rather than injected, so they must be
        /// resolvable before this view model is built.
        /// </summary>
        public HomeViewModel()
        {

            MeasureLabel = "START MEASUREMENT";
            ProjectsLabel = "Manage" + Environment.NewLine + "projects";
            SettingsLabel = "Settings";
            SyncLabel = "No internet";


            ISettingsService settingsService = ServiceLocator.Current.GetInstance<ISettingsService>();
            IEventAggregator eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

            // Read once here; the start command reads the setting again on each click instead of
            // using this property.
            PreMeasure = settingsService.PreMeasure;

            // If the check fails, CanSync keeps its default false and the caption stays "No
            // internet".
            if (ConnectivityService.DoWeHaveInternetConnection(1000))
            {
                CanSync = true;
                SyncLabel = "Syncronize";
            }

            eventAggregator.GetEvent<OfflineLoginEvent>().Subscribe(SetOfflineLogin);
            eventAggregator.GetEvent<LogoutEvent>().Subscribe(LogoutEventHandler);

        }

        private void LogoutEventHandler()
        {
            // Logging out turns sync back on without repeating the connectivity check or changing
            // the caption.
            CanSync = true;
        }

        private void SetOfflineLogin(string name)
        {
            CanSync = false;
        }

 

        private void HomeViewModel_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Shows the size of the collection that raised the event; for example, a collection of
            // 3 bolts gives "Syncronize 3".
            SyncLabel = $"Syncronize {(sender as ObservableCollection<Bolt>).Count}";
        }

        #region Commands
        public DelegateCommand StartMeasure => new DelegateCommand(RaiseStartMeasure);
        public DelegateCommand Sync => new DelegateCommand(RaiseSync);
        public DelegateCommand Projects => new DelegateCommand(RaiseProjects);
        public DelegateCommand Settings => new DelegateCommand(RaiseSettings);
        #endregion

        private void RaiseSettings()
        {
            IApplicationCommands applicationCommands = ServiceLocator.Current.GetInstance<IApplicationCommands>();
            applicationCommands.NavigateCommand.Execute("SettingsView");
        }

        private void RaiseProjects()
        {
            IApplicationCommands applicationCommands = ServiceLocator.Current.GetInstance<IApplicationCommands>();
            applicationCommands.NavigateCommand.Execute("ProjectsView");
        }

        private void RaiseSync()
        {
            IApplicationCommands applicationCommands = ServiceLocator.Current.GetInstance<IApplicationCommands>();
            // The sync pop-up is opened with a null payload.
            applicationCommands.PopUpCommand.Execute(new Tuple<string, INavigationPayload>("SyncView", null));
        }

        private void RaiseStartMeasure()
        {
            IApplicationCommands applicationCommands = ServiceLocator.Current.GetInstance<IApplicationCommands>();
            ISettingsService settingsService = ServiceLocator.Current.GetInstance<ISettingsService>();
            // The current setting chooses the pop-up: with pre-measuring on, PreMeasureView opens
            // instead of StartMeasuringView.
            if (settingsService.PreMeasure)
            {
                applicationCommands.PopUpCommand.Execute(new Tuple<string, INavigationPayload>("PreMeasureView", null));
                return;
            }
            applicationCommands.PopUpCommand.Execute(new Tuple<string, INavigationPayload>("StartMeasuringView", null));
        }
    }
}
