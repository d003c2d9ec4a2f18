/*
 * Drives the pre-measure pop-up, where the user fills in bolt details and then scans an RFID tag
 * to attach to the bolt. Editing the bound Bolt re-evaluates whether scanning may start, and a
 * received tag is copied onto the bolt and handed to CaptureView. A PremeasureContainer passed on
 * a later visit is stored locally unless its tag is already there, and a new bolt with the same
 * details is then offered for the next tag. Tag and pen-error handlers are subscribed on every
 * visit; both the back command and a received tag remove the tag subscription and cancel scanning.
 */
using ElneRa.Core.Events;
using ElneRa.Core;
using ElneRa.Core.Models;
using Prism.Regions;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using ElneRa.Core.ViewModels;
using ElneRa.Core.Extensions;
using ElneRa.Core.Services;
using ElneRa.Measuring.Navigation;
using System;
using System.ComponentModel;
using System.Linq;

namespace ElneRa.Home.ViewModels
{
    public class PreMeasureViewModel : BoltMetadataBase
    {
        private readonly IDialogService _dialogService;
        private readonly IScanTagService _scanTagService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPremeasureRepository _premeasureRepository;
        private SubscriptionToken _tagReceivedEventToken;
        private string _RFIDCode;
        private string _Message;
        private string _TopText;
        private string _ActionText;
        private bool _CanScan;

        public string RFIDCode
        {
            get => _RFIDCode;
            set => SetProperty(ref _RFIDCode, value);
        }

        public string Message
        {
            get => _Message;
            set => SetProperty(ref _Message, value);
        }

        public string TopText
        {
            get => _TopText;
            set => SetProperty(ref _TopText, value);
        }
        public string ActionText
        {
            get => _ActionText;
            set => SetProperty(ref _ActionText, value);
        }
        public bool CanScan
        {
            get => _CanScan;
            set => SetProperty(ref _CanScan,value);
        }

        #region Commands
        public DelegateCommand BackCommand => new DelegateCommand(RaiseBackCommand);
        #endregion

        public PreMeasureViewModel(IDialogService dialogService, 
            IApplicationCommands applicationCommands,
            IScanTagService scanTagService,
            IEventAggregator eventAggregator,
            IPremeasureRepository premeasureRepository,
            ISettingsService settingsService
            ) : base(applicationCommands, settingsService)
        {
            _dialogService = dialogService;
            _scanTagService = scanTagService;
            _eventAggregator = eventAggregator;
            _premeasureRepository = premeasureRepository;


            TopText = "Specify Bolt data";
            ActionText = "Please fill out bolt details";
        }


        /// <summary>
        /// Runs on any property change of the current bolt, so a positive ApxLength alone enables
        /// scanning. For example, ApxLength 0 sets CanScan false and restores the prompt texts,
        /// while 120 sets it true and calls StartScan again on each further edit.
        /// </summary>
        private void OnBoltPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CanScan = Bolt.ApxLength > 0;

            if (CanScan)
            {
                _scanTagService.StartScan();
                TopText = "Ready to tag";
                ActionText = "Scan the tag to proceed";
            }
            else
            {
                TopText = "Specify Bolt data";
                ActionText = "Please fill out bolt details";

            }
        }

        /// <summary>
        /// Leaves without a tag: the token-based tag subscription is dropped and the pen stops
        /// scanning before going home; the pen-error subscription stays until the next visit
        /// replaces it.
        /// </summary>
        private void RaiseBackCommand()
        {
            _eventAggregator.GetEvent<TagReceivedEvent>().Unsubscribe(_tagReceivedEventToken);
            _scanTagService.CancelScan();
            GoHome();
        }

        private void RaiseCouldNotConnectRFIDEvent(Exception obj)
        {
            Message = "Could not connect to RFID pen";
        }

        private void HandleTagReceivedEvent(string code)
        {
            if (string.IsNullOrEmpty(code)) return;

            Console.Beep();

            // Scanning stops and the handlers are unsubscribed before navigation, so only the first
            // valid tag is used and changes to the bolt handed on do not start a scan again.
            _scanTagService.CancelScan();

            Bolt.PropertyChanged -= OnBoltPropertyChanged;
            Bolt.Tag = code;

            // The code is passed twice, as PreMeasureCode and on the bolt itself, and the view
            // model's own Bolt instance is the one handed on.
            var payload = new CaptureNavigationContainer { PreMeasureCode = code, Bolt = Bolt };
            _eventAggregator.GetEvent<TagReceivedEvent>().Unsubscribe(_tagReceivedEventToken);
            ApplicationCommands.NavigateWithPayloadCommand.Execute(new Tuple<string, INavigationPayload>("CaptureView", payload));



        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            CanScan = false;

            base.OnNavigatedTo(navigationContext);
            // Subscribes again on every visit. Only the token of the latest subscription is kept
            // for unsubscribing; the pen subscription of the last visit is removed first.
            _tagReceivedEventToken = _eventAggregator.GetEvent<TagReceivedEvent>().Subscribe(HandleTagReceivedEvent);
            _eventAggregator.GetEvent<CouldNotConnectRFIDEvent>().Unsubscribe(RaiseCouldNotConnectRFIDEvent);
            _eventAggregator.GetEvent<CouldNotConnectRFIDEvent>().Subscribe(RaiseCouldNotConnectRFIDEvent);


            // The as cast gives null when no payload, or a payload of another type, was passed,
            // and that selects the fresh-bolt branch.
            PremeasureContainer payload = navigationContext.Parameters[NavigationParameterNames.Payload] as PremeasureContainer;

            if (payload != null)
            {

                var clone = payload.Bolt.Clone();

                var existingBolts = _premeasureRepository.GetAllLocally();

                // If a bolt with the same tag is already stored locally, it is not saved again:
                // the user is told, the form is refilled from the clone's details and scanning
                // restarts.
                if (existingBolts.Any(b=>b.Tag == clone.Tag))
                {
                    var dialogParams = new DialogParameters();
                    dialogParams.Add("Text", "The scanned tag is already there");
                    _dialogService.ShowDialog("ErrorDialog", dialogParams, null); 
                    Reset(clone);
                    _scanTagService.StartScan();
                    return;
                }

                // Reset runs before saving, so the form already shows the next bolt while the
                // clone is added to the collection from GetAllLocally and SaveLocally is called.
                Reset(clone);

                existingBolts.Add(clone);

                _premeasureRepository.SaveLocally();


                // Scanning is restarted directly here because Reset sets CanScan without going
                // through OnBoltPropertyChanged.
                _scanTagService.StartScan();
            }
            else
            {
                // Without a payload the form starts from an empty bolt with Guid.Empty, and only
                // later property changes unlock scanning.
                Bolt = new Bolt(Guid.Empty);
                Bolt.PropertyChanged += OnBoltPropertyChanged;
            }




        }

        /// <summary>
        /// Builds a new empty bolt that carries over the given bolt's details but not its tag. The
        /// handler is attached only after the copying, so the copying does not trigger a scan, and
        /// CanScan is set true directly.
        /// </summary>
        public void Reset(Bolt clone)
        {
            Bolt = new Bolt(Guid.Empty);
            Bolt.BoltType = clone.BoltType;
            Bolt.BoltSize = clone.BoltSize;
            Bolt.Material = clone.Material;
            Bolt.ApxLength = clone.ApxLength;
            Bolt.Flange = clone.Flange;
            Bolt.NrWashers = clone.NrWashers;
            Bolt.SpringConstant = clone.SpringConstant;
            Bolt.ProductionBatch = clone.ProductionBatch;
            Bolt.SupplierName = clone.SupplierName;
            Bolt.PropertyChanged += OnBoltPropertyChanged;
            CanScan = true;
        }
    }
}
