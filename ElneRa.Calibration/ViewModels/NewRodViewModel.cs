/*
 * Lets the user enter a new rod handed in through navigation, then save it to the calibration
 * service, send it on for measurement, or leave. The constructor takes the user name from the auth
 * service and the rod list from the service's CloudRods. OnNavigatedTo has to run before any
 * command, because every command except back reads Rod. Save, measure and back all end in Exit,
 * which hides the extra info panel and navigates to the settings view.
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
using System.Linq;

namespace ElneRa.Calibration.ViewModels
{
    class NewRodViewModel : ViewModelBase
    {
        public IAuthService _authService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ICalibrationService _calibrationService;
        public BoltSizes BoltSizes { get; set; }
        private ObservableCollection<Rod> _rods;
        public ObservableCollection<Rod> Rods
        {
            get => _rods;
            set => SetProperty(ref _rods, value);
        }
        private Rod _rod;
        public Rod Rod
        {
            get => _rod;
            set => SetProperty(ref _rod, value);
        }
        private bool _ShowApxInfo;
        public bool ShowApxInfo
        {
            get => _ShowApxInfo;
            set => SetProperty(ref _ShowApxInfo, value);
        }
        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }




        public NewRodViewModel(IApplicationCommands applicationCommands, IAuthService authService, ICalibrationService calibrationService, IEventAggregator eventAggregator) : base(applicationCommands)
        {
            _authService = authService;
            _calibrationService = calibrationService;
            _eventAggregator = eventAggregator;

            // Read once at construction; nothing in this class updates it later.
            Name = _authService.Identity.User.Identity.Name;
            Rods = _calibrationService.CloudRods;

        }

        /// <summary>
        /// Each read of these properties builds a new DelegateCommand, so a binding keeps whichever
        /// instance it read.
        /// </summary>
        public DelegateCommand BackCommand => new(RaiseCancelCommand);
        public DelegateCommand SaveCommand => new(RaiseSaveCommand);
        public DelegateCommand MeasureRodCommand => new(RaiseMeasureRodCommand);
        /// <summary>
        /// Flips the panel flag; Exit sets it back to false, so the next visit starts with the
        /// panel hidden.
        /// </summary>
        public DelegateCommand ShowApxInfoCommand => new(() => { ShowApxInfo = !ShowApxInfo; });

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // The payload is expected to be a RodViewContainer, and its Rod replaces the current
            // one.
            var container = navigationContext.Parameters[NavigationParameterNames.Payload] as RodViewContainer;
            Rod = container.Rod;
        }

        /// <summary>
        /// Adds the rod only when no listed rod shares its Tag and none shares its SerialNumber. On
        /// either match the method ends with the view still open and nothing added. Example: listed
        /// tags A and B, new tag C with an unused serial, so AddRod runs and then Exit.
        /// </summary>
        private void RaiseSaveCommand()
        {
            if (Rods.Any(x => x.Tag == Rod.Tag))
            {

            }
            else if (Rods.Any(x => x.SerialNumber == Rod.SerialNumber))
            {
                return;
            }
            else
            {
                _calibrationService.AddRod(Rod);
                Exit();
            }

        }

        private void RaiseMeasureRodCommand()
        {
            // Sends the rod's tag and serial to subscribers of TagSerialNumberReceivedEvent
            // without adding the rod to the service, then leaves the view.
            _eventAggregator.GetEvent<TagSerialNumberReceivedEvent>().Publish(new TagSerial { SerialNumber = Rod.SerialNumber, Tag = Rod.Tag});
            Exit();
        }

        private void RaiseCancelCommand()
        {
            Exit();
        }


        private void Exit()
        {
            ShowApxInfo = false;
            // The shared navigate command is handed the view name "SettingsView" as its target.
            ApplicationCommands.NavigateCommand.Execute("SettingsView");
        }

    }
}
