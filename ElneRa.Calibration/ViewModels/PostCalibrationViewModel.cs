/*
 * Shows the result screen after a calibration. The sensor and rod arrive together in a
 * PostCalibrationContainer on navigation, and the validity period in days comes from the settings
 * service when the view model is built. Going back first publishes a settings update event with no
 * payload, then closes the scan-tag popup.
 */
using ElneRa.Core;
using ElneRa.Core.Events;
using ElneRa.Core.Models;
using ElneRa.Core.Models.Calibration;
using ElneRa.Core.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace ElneRa.Calibration.ViewModels
{
    public class PostCalibrationViewModel : ViewModelBase
    {
        private readonly IApplicationCommands applicationCommands;
        private readonly ISettingsService _settingsService;
        private readonly IEventAggregator _eventAggregator;
        private Sensor _sensor;
        public Sensor Sensor
        {
            get => _sensor;
            set => SetProperty(ref _sensor, value);
        }
        private Rod _rod;
        public Rod Rod
        {
            get => _rod;
            set => SetProperty(ref _rod, value);
        }
        private int _validationDays;
        public int ValidationDays
        {
            get => _validationDays;
            set => SetProperty(ref _validationDays, value);
        }
        public PostCalibrationViewModel(IApplicationCommands applicationCommands, ISettingsService settingsService, IEventAggregator eventAggregator) : base(applicationCommands)
        {
            this.applicationCommands = applicationCommands;
            _settingsService = settingsService;
            _eventAggregator = eventAggregator;
            // Read once at construction, so a later change to CalibrationValidity only shows in a
            // new instance.
            ValidationDays = _settingsService.CalibrationValidity;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Sensor and Rod are both taken from this one payload container.
            var container = navigationContext.Parameters[NavigationParameterNames.Payload] as PostCalibrationContainer;
            Sensor = container.Sensor;
            Rod = container.Rod;
        }

        public DelegateCommand BackCommand => new(RaiseBackCommand);

        private void RaiseBackCommand()
        {
            // UpdateSettingsEvent takes no payload, so subscribers get only the signal. It is
            // published before the popup is closed.
            _eventAggregator.GetEvent<UpdateSettingsEvent>().Publish();
            ApplicationCommands.CloseScanTagPopUpCommand.Execute(true);
        }
    }
}
