/*
 * Lets the user fill in a new sensor handed in through navigation and add it to the calibration
 * service from a popup. On navigation the sensor is stamped with the signed-in user's id and
 * watched for property changes, so the bound CanAdd flag is raised again whenever any sensor field
 * changes. Saving adds the sensor only when neither its tag nor its serial number is already
 * listed. Saving and cancelling both close the popup through Exit, which also stops watching the
 * sensor.
 */
using ElneRa.Calibration.Navigation;
using ElneRa.Core;
using ElneRa.Core.Events;
using ElneRa.Core.Models;
using ElneRa.Core.Models.Calibration;
using ElneRa.Core.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ElneRa.Calibration.ViewModels
{
    class NewSensorViewModel : ViewModelBase
    {

        public IAuthService _authService;
        private readonly ICalibrationService _calibrationService;
        public SensorSize SensorSize { get; set; }
        public SensorFrequency SensorFrequency { get; set; }
        private ObservableCollection<Sensor> _sensors;
        public ObservableCollection<Sensor> Sensors
        {
            get => _sensors;
            set => SetProperty(ref _sensors, value);
        }
        private Sensor _sensor;
        public Sensor Sensor
        {
            get => _sensor;
            set => SetProperty(ref _sensor, value);
        }
        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// False with no sensor. Otherwise true only when a size other than None is chosen and the
        /// serial number is not the empty string. Because it is computed, the view only sees a new
        /// value after a RaisePropertyChanged call for it.
        /// </summary>
        public bool CanAdd
        {
            get
            {
                if (Sensor == null)
                    return false;
                return Sensor.Size != SensorSize.None && Sensor.SerialNumber != string.Empty;
            }
        }



        public NewSensorViewModel(IApplicationCommands applicationCommands, IAuthService authService, ICalibrationService calibrationService) : base(applicationCommands)
        {
            _authService = authService;
            _calibrationService = calibrationService;
            Name = _authService.Identity.User.Identity.Name;
            Sensors = _calibrationService.Sensors;
        }

        public DelegateCommand BackCommand => new(RaiseCancelCommand);
        public DelegateCommand SaveCommand => new(RaiseSaveCommand);

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            var container = navigationContext.Parameters[NavigationParameterNames.Payload] as SensorViewContainer;
            Sensor = container.Sensor;
            // UserId is set from the current identity before the user edits anything, so a sensor
            // added by save carries it.
            Sensor.UserId = _authService.Identity.UserId;
            // Paired with the removal in Exit; each navigation adds one handler to whichever
            // sensor was passed in.
            Sensor.PropertyChanged += Sensor_PropertyChanged;
            // Raised once here so the view evaluates CanAdd for the newly passed sensor before any
            // edit.
            RaisePropertyChanged(nameof(CanAdd));
        }

        private void Sensor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(CanAdd));
        }

        /// <summary>
        /// A tag match or a serial match leaves the popup open with nothing added. Only an unused
        /// tag together with an unused serial reaches AddSensor and Exit.
        /// </summary>
        private void RaiseSaveCommand()
        {
            if (Sensors.Any(x => x.Tag == Sensor.Tag))
            {

            }
            else if (Sensors.Any(x => x.SerialNumber == Sensor.SerialNumber))
            {
                return;
            }
            else
            {
                _calibrationService.AddSensor(Sensor);
                Exit();
            }

        }

        private void RaiseCancelCommand()
        {
            Exit();
        }


        private void Exit()
        {
            // Subscribed again in OnNavigatedTo, so the closed popup is not kept by the sensor.
            Sensor.PropertyChanged -= Sensor_PropertyChanged;
            // The view model itself is the argument passed to the close-popup command.
            ApplicationCommands.ClosePopUpCommand.Execute(this);
        }
    }
}
