/*
 * Drives the calibration sensor list. It shows the sensors held by the calibration service and
 * works out whether the user may add sensors. It also runs the tag-scanning flows for adding,
 * highlighting, retagging and creating sensors. Each scan flow builds a ScanTagModalContainer,
 * subscribes a handler to TagForHighlightReceivedEvent and stores the token in the container. It
 * then opens the scan-tag pop-up through the application commands. The handler answers by
 * publishing ScanTagModalEvent with Close or Error. Settings and active-sensor events reload the
 * list from the service. Removal goes through a dialog whose callback builds a TrashSensor.
 */
using ElneRa.Calibration.Navigation;
using ElneRa.Calibration.Views;
using ElneRa.Core;
using ElneRa.Core.Events;
using ElneRa.Core.Extensions;
using ElneRa.Core.Models;
using ElneRa.Core.Models.Calibration;
using ElneRa.Core.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ElneRa.Calibration.ViewModels
{
    class SensorListViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IActiveSensorService _activeSensorService;
        private readonly ICalibrationService _calibrationService;
        private readonly IDialogService _dialogService;
        private Identity _identity;
        private bool _isAdmin;
        private bool _canSync;
        private bool _showAddSensor;
        private Sensor _selectedSensor;
        private Sensor _activeSensor;
        private ObservableCollection<Sensor> _sensors;
        private ObservableCollection<Rod> _rods;
        private bool _showTag;

        public Identity Identity { get => _identity; set => SetProperty(ref _identity, value); }
        public bool IsAdmin { get => _isAdmin; set => SetProperty(ref _isAdmin, value); }

        public SensorListViewModel(IApplicationCommands applicationCommands,
            IEventAggregator eventAggregator,
            IActiveSensorService activeSensorService,
            ICalibrationService calibrationService,
            IDialogService dialogService,
            IAuthService authService) : base(applicationCommands)
        {
            _eventAggregator = eventAggregator;
            _activeSensorService = activeSensorService;
            _calibrationService = calibrationService;
            _identity = authService.Identity;
            // Connectivity is checked once here, and CanSync must be set before UserAuthenticated
            // runs below, because ShowAddSensorButton is computed from it. The button therefore
            // reflects connectivity at construction time.
            this.CanSync = ConnectivityService.DoWeHaveInternetConnection(1000);
            _dialogService = dialogService;


            _eventAggregator.GetEvent<UpdateSettingsEvent>().Subscribe(UpdateSettingsEvent);
            _eventAggregator.GetEvent<ActiveSensorEvent>().Subscribe(RaiseSetActiveSensor);
            _eventAggregator.GetEvent<UserAuthenticatedEvent>().Subscribe(UserAuthenticated);

            // Runs both handlers once directly, so identity, permissions and the sensor list are
            // filled without waiting for the first events.
            UserAuthenticated(authService.Identity);
            UpdateSettingsEvent();
        }

        private void UserAuthenticated(Identity identity)
        {
            if(identity != null)
            {
                Identity = identity;
                // Reads the permissions through _identity, which the Identity setter has just
                // updated. Only an exact "Admin" entry grants admin.
                IsAdmin = _identity.UserPermissons.Contains("Admin");
                // Adding sensors is offered only to an admin while a connection was available.
                ShowAddSensorButton = CanSync && IsAdmin;
            }
            else
            {
                // A null identity clears the permission flags but leaves the previous Identity in
                // place.
                IsAdmin = ShowAddSensorButton = false;
            }
        }
        private bool _sensorSelected = false;
        private void UpdateSettingsEvent()
        {
            // Prism's SetProperty skips notification when the value is equal. Clearing to null
            // first forces a change notification even when the service returns the same collection
            // instance.
            Sensors = null;
            Sensors = _calibrationService.Sensors;
        }
        /// <summary>
        /// Each getter builds a new DelegateCommand on every access, and none has a CanExecute
        /// condition.
        /// </summary>
        public DelegateCommand RemoveSensorCommand { get => new DelegateCommand(RaiseRemoveSensor); }
        public DelegateCommand AddSensorCommand { get => new DelegateCommand(RaiseAddSensor); }
        public DelegateCommand NewSensorCommand { get => new DelegateCommand(RaiseNewSensor); }
        public DelegateCommand RetagSensorCommand { get => new DelegateCommand(RaiseRetagSensorCommand); }
        public DelegateCommand ShowTagCommand { get => new DelegateCommand(RaiseShowTag); }
        public DelegateCommand VerifyCalibration { get => new DelegateCommand(RaiseVerifyCalibration); }
        public DelegateCommand ScanAndHighlight { get => new DelegateCommand(RaiseScanAndHighlightCommand); }
        public bool CanSync { get => _canSync; set
            {
                SetProperty(ref _canSync, value); }
        }
        public bool ShowAddSensorButton { get => _showAddSensor; set {
                SetProperty(ref _showAddSensor, value); }
        }
        public bool SensorSelected { get => _sensorSelected; set => SetProperty(ref _sensorSelected, value); }
        public Sensor SelectedSensor { get => _selectedSensor; set => SetProperty(ref _selectedSensor, value); }
        public Sensor ActiveSensor { get => _activeSensor; set => SetProperty(ref _activeSensor, value); }
        public ObservableCollection<Sensor> Sensors { get => _sensors; set => SetProperty(ref _sensors, value); }
        public ObservableCollection<Rod> Rods { get => _rods; set => SetProperty(ref _rods, value); }
        private void RaiseRemoveSensor()
        {
            DialogParameters p = new DialogParameters();
            p.Add("Sensor", SelectedSensor);
            // The selected sensor goes to the dialog under the key "Sensor". RemoveSensorCallback
            // handles the result.
            _dialogService.ShowDialog("RemoveSensorDialog", p, RemoveSensorCallback);
        }
        public bool ShowTag { get => _showTag; set => SetProperty(ref _showTag, value); }

        /// <summary>
        /// Starts true because ShowTag starts false, so the two flags begin as opposites.
        /// </summary>
        private bool _invertedShowTag = true;
        public bool InvertedShowTag { get => _invertedShowTag; set => SetProperty(ref _invertedShowTag, value); }
        private void RaiseShowTag()
        {
            ShowTag = !ShowTag;
            // Set after the toggle, so it always holds the opposite of the new ShowTag.
            InvertedShowTag = !ShowTag;
        }
        private void RemoveSensorCallback(IDialogResult obj)
        {
            // Only an OK result removes anything. Any other button leaves the sensor list
            // untouched.
            if (obj.Result == ButtonResult.OK)
            {
                // Wraps whatever sensor is selected when the dialog closes. The reason enum
                // becomes its description text, and the free-text reason is copied as given.
                var trash = new TrashSensor(SelectedSensor);
                trash.RemoveReason = obj.Parameters.GetValue<RemoveSensorReason>("RemoveReason").Description();
                trash.Reason = obj.Parameters.GetValue<string>("Reason");
                _calibrationService.RemoveSensor(trash);
            }
        }

        /// <summary>
        /// Ignores the event type and reloads the list with the same null-then-assign step as
        /// UpdateSettingsEvent.
        /// </summary>
        private void RaiseSetActiveSensor(ActiveSensorEventType obj)
        {
            Sensors = null;
            Sensors = _calibrationService.Sensors;
        }
        private void RaiseAddSensor()
        {
            ScanTagModalContainer c = new ScanTagModalContainer();

            c.Title = "SCAN SENSOR TAG";
            c.SubTitle = "Add Cloud sensor";
            // The handler's subscription token is kept in the payload handed to the scan-tag
            // modal.
            c.SubscriptionToken = _eventAggregator.GetEvent<TagForHighlightReceivedEvent>().Subscribe(AddCloudSensorToLocalSensors);
            ApplicationCommands.ScanTagPopUpCommand.Execute(new Tuple<string, INavigationPayload>("ScanTagModal",
                                c));

        }

        private void AddCloudSensorToLocalSensors(string tag)
        {
            // The scanned tag is matched against the cloud sensors, and the first match is used.
            var sensor = _calibrationService.CloudSensors.FirstOrDefault(x => x.Tag == tag);

            if (sensor != null)
            {
                // Clears the last calibration time to default(DateTime) before the sensor joins
                // the local list and everything is saved.
                sensor.LastCalibration = default(DateTime);
                _calibrationService.Sensors.Add(sensor);
                _calibrationService.SaveAll();

                _eventAggregator.GetEvent<ScanTagModalEvent>().Publish(new ScanTagModalContainer(ScanTagModalEventEnum.Close));
            }
            else
            {
                // When no cloud sensor carries the tag, the modal stays open and shows an error
                // instead.
                _eventAggregator.GetEvent<ScanTagModalEvent>().Publish(new ScanTagModalContainer(ScanTagModalEventEnum.Error) { ErrorMessage = "Sensor tag not found" });
            }
        }

        #region CommandScanAndHighlight
        private void RaiseScanAndHighlightCommand()
        {
            ScanTagModalContainer c = new ScanTagModalContainer();
            c.Title = "SCAN SENSOR TAG";
            c.SubTitle = "Scan and highlight";
            c.SubscriptionToken = _eventAggregator.GetEvent<TagForHighlightReceivedEvent>().Subscribe(TagForHighlightReceivedEventHandler);
            ApplicationCommands.ScanTagPopUpCommand.Execute(new Tuple<string, INavigationPayload>("ScanTagModal",
                    c));
        }

        private void TagForHighlightReceivedEventHandler(string code)
        {
            // Matches against the local list shown here. SingleOrDefault throws
            // InvalidOperationException if two sensors share the scanned tag.
            if (Sensors.SingleOrDefault(b => b.Tag == code) != null)
            {
                SelectedSensor = Sensors.SingleOrDefault(b => b.Tag == code);
                _eventAggregator.GetEvent<ScanTagModalEvent>().Publish(new ScanTagModalContainer(ScanTagModalEventEnum.Close));

            }
            else
            {
                _eventAggregator.GetEvent<ScanTagModalEvent>().Publish(new ScanTagModalContainer(ScanTagModalEventEnum.Error) { ErrorMessage = "Sensor tag not found" });

            }
        }
        #endregion
        #region RetagCommand

        private void RaiseRetagSensorCommand()
        {
            ScanTagModalContainer c = new ScanTagModalContainer();
            c.Title = "Retagging";
            // Builds the subtitle from the selected sensor's serial number and current tag, so a
            // sensor must be selected before this command runs.
            c.SubTitle = "Scan tag for Sensor " + SelectedSensor.SerialNumber +" that will replace " + SelectedSensor.Tag + " ";
            c.SubscriptionToken = _eventAggregator.GetEvent<TagForHighlightReceivedEvent>().Subscribe(this.TagNewSensorTag);
            ApplicationCommands.ScanTagPopUpCommand.Execute(new Tuple<string, INavigationPayload>("ScanTagModal",
                    c));
        }

        private void TagNewSensorTag(string tag)
        {
            // The sensor is found in the service list by the selected sensor's current tag, not by
            // reference, and the first match is taken.
            var sensor = _calibrationService.Sensors.FirstOrDefault(x => x.Tag == SelectedSensor.Tag);
            // Marks the sensor as changed, then replaces its tag. The modal closes before SaveAll
            // persists the change.
            sensor.WasChanged = true;
            sensor.Tag = tag;
            _eventAggregator.GetEvent<ScanTagModalEvent>().Publish(new ScanTagModalContainer(ScanTagModalEventEnum.Close));

            _calibrationService.SaveAll();
        }
        #endregion

        #region NewCommand
        private void RaiseNewSensor()
        {
            ScanTagModalContainer c = new ScanTagModalContainer();
            c.Title = "SCAN SENSOR TAG";
            c.SubTitle = "Add new cloud sensor";
            c.SubscriptionToken = _eventAggregator.GetEvent<TagForHighlightReceivedEvent>().Subscribe(TagForNewSensorReceivedEventHandler);
            ApplicationCommands.ScanTagPopUpCommand.Execute(new Tuple<string, INavigationPayload>("ScanTagModal",
                                    c));
        }

        private void TagForNewSensorReceivedEventHandler(string tag)
        {
            // The new tag is checked only against the cloud sensors. A tag already used there
            // produces an error and no new sensor.
            if (!_calibrationService.CloudSensors.Any(x => x.Tag == tag))
            {
                // The new sensor starts with only the scanned tag and a weekly frequency, and is
                // handed to NewSensorView for the rest of its details.
                var v = new SensorViewContainer() { Sensor = new Sensor() { Tag = tag, Frequency = SensorFrequency.Weekly } };

                // The scan modal is closed before NewSensorView opens through the general pop-up
                // command rather than the scan-tag one.
                _eventAggregator.GetEvent<ScanTagModalEvent>().Publish(new ScanTagModalContainer(ScanTagModalEventEnum.Close));


                ApplicationCommands.PopUpCommand.Execute(new Tuple<string, INavigationPayload>("NewSensorView",
                    v));
            }
            else
            {
                _eventAggregator.GetEvent<ScanTagModalEvent>().Publish(new ScanTagModalContainer(ScanTagModalEventEnum.Error) { ErrorMessage = "Sensor tag used on sensor" });

            }
        }
        #endregion

        #region VerifyCommand
        private void RaiseVerifyCalibration()
        {
            // Publishes StartCalibrationEvent with no payload, so no sensor selection is passed
            // along with it.
            _eventAggregator.GetEvent<StartCalibrationEvent>().Publish();
        } 
        #endregion
    }
}
