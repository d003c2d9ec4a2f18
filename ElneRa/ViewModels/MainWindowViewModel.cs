/*
 * View model of the main window that turns shared application commands into Prism region
 * navigation. Its commands are registered on composite commands, so invoking those routes here.
 * Plain and payload navigations target the body region, close the popup flags and publish
 * HideBreadcrumbEvent. Popup navigations set the popup flags visible and target the popup region.
 * Event subscriptions keep the sync and login state in bindable flags. The constructor then loads
 * the logo, applies the premeasure colour and fills the offline account list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ElneRa.Core;
using ElneRa.Core.Events;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using ElneRa.Sync;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace ElneRa.ViewModels
{
    public class MainWindowViewModel : BindableBase
    {
        #region Variables

        private IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IAuthService _authService;
        private readonly ISettingsService _settingsService;
        private Visibility _visibilityPopUp = Visibility.Hidden;
        private bool _showPopUp;
        private DelegateCommand<string> _navigateCommand;
        private DelegateCommand<Tuple<string, INavigationPayload>> _popupCommand;
        private DelegateCommand<Tuple<string, INavigationPayload>> _navigateWithPayloadCommand;
        private string _title = "ElneRa";
        private string _loginText;
        private bool _syncing;
        private bool _syncingError;

        #endregion

        #region Properties
        
        /// <summary>
        /// Returns false when no region is registered yet. Otherwise it returns true only when the
        /// popup region holds no views. The ShowPopUp flags are not consulted.
        /// </summary>
        public bool IsNoPopUpActive
        {
            get
            {
                if (!_regionManager.Regions.Any()) return false;
                return !_regionManager.Regions[RegionNames.PopUpWindow].Views.Any();
            }
        }

        public bool ShowPopUp
        {
            get => _showPopUp;
            set => SetProperty(ref _showPopUp, value);
        }

        public Visibility VisibilityPopUp
        {
            get => _visibilityPopUp;
            set => SetProperty(ref _visibilityPopUp, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string LoginText
        {
            get => _loginText;
            set => SetProperty(ref _loginText, value);
        }

        public bool Syncing
        {
            get => _syncing;
            set => SetProperty(ref _syncing, value);
        }

        public bool SyncingError
        {
            get => _syncingError;
            set => SetProperty(ref _syncingError, value);
        }


        private bool _NoOfflineAccounts;

        public bool NoOfflineAccounts
        {
            get => _NoOfflineAccounts;
            set => SetProperty(ref _NoOfflineAccounts, value);
        }



        private ObservableCollection<OfflineAccount> _OfflineAccounts;

        public ObservableCollection<OfflineAccount> OfflineAccounts
        {
            get => _OfflineAccounts;
            set => SetProperty(ref _OfflineAccounts, value);
        }

        private OfflineAccount _SelectedOfflineAccount;

        public OfflineAccount SelectedOfflineAccount
        {
            get => _SelectedOfflineAccount;
            // A non-null selection publishes OfflineLoginEvent with the account name before the
            // field is stored. Setting null, as logout does, publishes nothing.
            set
            {
                if (value != null)
                    _eventAggregator.GetEvent<OfflineLoginEvent>()
                        .Publish(value.Name);

                SetProperty(ref _SelectedOfflineAccount, value);

            }
        }

        private ImageSource _logo;

        public ImageSource LogoSource
        {
            get => _logo;
            set => SetProperty(ref _logo, value);
        }

        /// <summary>
        /// Each command is created once and cached. The instance registered in the constructor is
        /// therefore the same one returned to bindings.
        /// </summary>
        public DelegateCommand<string> NavigateCommand => _navigateCommand ?? (_navigateCommand = new DelegateCommand<string>(RaiseNavigateCommand));


        /// <summary>
        /// Item1 of the tuple is the navigation path and Item2 is the payload.
        /// </summary>
        public DelegateCommand<Tuple<string, INavigationPayload>> NavigateWithPayloadCommand =>
            _navigateWithPayloadCommand ?? (_navigateWithPayloadCommand =
                new DelegateCommand<Tuple<string, INavigationPayload>>(
                    t => RaiseNavigateWithPayloadCommand(t.Item1, t.Item2)));

        public DelegateCommand<Tuple<string, INavigationPayload>> PopUpCommand => _popupCommand ?? (_popupCommand = new DelegateCommand<Tuple<string, INavigationPayload>>((t) => RaisePopUpCommand(t.Item1, t.Item2)));

        #endregion

        #region Constructors

        public MainWindowViewModel(IRegionManager regionManager,
            IApplicationCommands applicationCommands, IEventAggregator eventAggregator, 
            IAuthService authService, ISettingsService settingsService)
        {
            _authService = authService;
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            _settingsService = settingsService;
            applicationCommands.NavigateCommand.RegisterCommand(NavigateCommand);
            applicationCommands.PopUpCommand.RegisterCommand(PopUpCommand);
            
            applicationCommands.NavigateWithPayloadCommand.RegisterCommand(NavigateWithPayloadCommand);
            _eventAggregator.GetEvent<LogoutEvent>().Subscribe(LogoutEventHandler);
            _eventAggregator.GetEvent<PremeasureSyncingStartEvent>().Subscribe(PremeasureSyncingStartHandler);
            _eventAggregator.GetEvent<PremeasureSyncingStopEvent>().Subscribe(PremeasureSyncingStopHandler);
            _eventAggregator.GetEvent<PremeasureSyncingErrorEvent>().Subscribe(PremeasureSyncingErrorHandler);
            

            
            // File.OpenRead throws if the logo file cannot be opened, and that exception
            // propagates out of this constructor.
            SetupLogo();
            HandlePremeasure();
            HandleOfflineAccounts();
        }

        /// <summary>
        /// The error flag stays set after a stop and is cleared only by the next start event.
        /// </summary>
        private void PremeasureSyncingErrorHandler()
        {
            SyncingError = true;
        }

        private void PremeasureSyncingStopHandler()
        {
            Syncing = false;
        }

        private void PremeasureSyncingStartHandler()
        {
            Syncing = true;
            SyncingError = false;
        }



        /// <summary>
        /// With no accounts, OfflineAccounts stays null and only NoOfflineAccounts becomes true.
        /// Otherwise NoOfflineAccounts keeps its default of false.
        /// </summary>
        private void HandleOfflineAccounts()
        {
            var offlineAccounts = _authService.OfflineAccounts;
            if (!offlineAccounts.Any())
            {
                NoOfflineAccounts = true;
                return;
            }

            var accounts = new ObservableCollection<OfflineAccount>();

            accounts.AddRange(offlineAccounts);
            OfflineAccounts = accounts;
        }

        

        /// <summary>
        /// Clearing the selection goes through the property setter, which skips publishing for
        /// null.
        /// </summary>
        private void LogoutEventHandler()
        {
            SelectedOfflineAccount = null;
        }

        #region Setups
        private void HandlePremeasure()
        {
            // In premeasure mode this replaces the application-wide "LightGray" brush resource
            // with an opaque colour. Nothing here restores the original brush.
            if (_settingsService.PreMeasure)
            {
                Application.Current.Resources["LightGray"] = new SolidColorBrush(Color.FromArgb(255, 138, 191, 166));
            }
        }
        #endregion

        #region Actions

        private void RaiseNavigateWithPayloadCommand(string navigationPath, INavigationPayload obj)
        {
            // A null or empty path throws before any flag changes or event is published.
            if (string.IsNullOrEmpty(navigationPath))
                throw new ArgumentNullException();


            var navParm = new NavigationParameters();
            navParm.Add(NavigationParameterNames.Payload, obj);

            // The popup flags are cleared and the breadcrumb hidden before navigating. A target
            // view can then publish its own ShowBreadcrumbEvent without being overridden by this
            // hide.
            DeactivatePopUp();

            _eventAggregator.GetEvent<HideBreadcrumbEvent>().Publish();
            try
            {
                // Dispatcher.Invoke runs the navigation synchronously on the UI thread, so callers
                // on other threads block until it returns. Exceptions are logged and rethrown.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _regionManager.RequestNavigate(RegionNames.Body, navigationPath, navParm);
                });
            }
            catch (Exception e)
            {
                Logger.Log("In RaiseNavigateWithPayloadCommand we got ", e);
                throw;
            }
        }

        /// <summary>
        /// The popup is marked visible before the navigation runs, and it stays marked if that
        /// navigation throws. The breadcrumb is left as it is.
        /// </summary>
        private void RaisePopUpCommand(string navigationPath, object obj)
        {
            if (string.IsNullOrEmpty(navigationPath))
                throw new ArgumentNullException();

            ActivatePopUp();

            var navParm = new NavigationParameters();
            navParm.Add(NavigationParameterNames.Payload, obj);

            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _regionManager.RequestNavigate(RegionNames.PopUpWindow, navigationPath, navParm);
                });
            }
            catch (Exception e)
            {
                Logger.Log("In RaisePopUpCommand we got ", e);
                throw;
            }
        }
        private void ActivatePopUp()
        {
            ShowPopUp = true;
            VisibilityPopUp = Visibility.Visible;
        }


        /// <summary>
        /// Same sequence as the payload variant, except that no navigation parameters are passed.
        /// </summary>
        private void RaiseNavigateCommand(string navigationPath)
        {
            if (string.IsNullOrEmpty(navigationPath))
                throw new ArgumentNullException();

            DeactivatePopUp();
            _eventAggregator.GetEvent<HideBreadcrumbEvent>().Publish();
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _regionManager.RequestNavigate(RegionNames.Body, navigationPath);
                });
            }
            catch (Exception e)
            {
                Logger.Log("In RaiseNavigateCommand we got ", e);
                throw;
            }
        }

        /// <summary>
        /// Only the bound flags change here. Views already in the popup region are not removed, so
        /// IsNoPopUpActive can still return false afterwards.
        /// </summary>
        private void DeactivatePopUp()
        {
            ShowPopUp = false;
            VisibilityPopUp = Visibility.Hidden;
        }

        #endregion
        #endregion
        #region Helpers
        private void SetupLogo()
        {
            
            using (var stream = System.IO.File.OpenRead("Views/logo.png"))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                // OnLoad decodes the pixels during EndInit. This lets the stream be disposed at
                // the end of the using block while the image stays usable.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                LogoSource = image;
            }
        }
        #endregion
    }
}
