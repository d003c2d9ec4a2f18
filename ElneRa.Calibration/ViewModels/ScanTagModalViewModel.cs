/*
 * Drives the scan-tag pop-up. On navigation it reads a ScanTagModalContainer from the navigation
 * parameters, copies its texts, callback and subscription token into bindable properties,
 * subscribes to three aggregator events and starts an RFID scan. While the pop-up is open,
 * ScanTagModalEvent messages change its texts, show an error or close it. Each received tag
 * triggers a beep, a rescan and a republish as TagForHighlightReceivedEvent. Exit is the teardown
 * path: it cancels the scan, drops the three subscriptions, disposes the held token and closes the
 * pop-up through the application command.
 */
using ElneRa.Core;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using ElneRa.Core.Events;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using ElneRa.Core.Models.Calibration;
using System.Windows;

namespace ElneRa.Calibration.ViewModels
{
    internal class ScanTagModalViewModel : ViewModelBase
    {
        private readonly IScanTagService _scanTagService;
        private readonly IEventAggregator _eventAggregator;
        private string _ErrorTitle;
        private string _SubTitle;
        private string _ErrorMessage;
        private string _ButtonText;
        private Action _Function;
        private string _Title = "Scan tag";

        public ScanTagModalViewModel(IApplicationCommands applicationCommands, IScanTagService scanTagService, IEventAggregator eventAggregator) : base(applicationCommands)
        {
            _scanTagService = scanTagService;
            _eventAggregator = eventAggregator;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            _eventAggregator.GetEvent<ScanTagModalEvent>().Subscribe(UpdateScanTagModal);
            _eventAggregator.GetEvent<TagReceivedEvent>().Subscribe(TagReceivedEventHandler);
            _eventAggregator.GetEvent<CouldNotConnectRFIDEvent>().Subscribe(RaiseCouldNotConnectRFIDEvent);

            // The payload is expected under NavigationParameterNames.Payload as a
            // ScanTagModalContainer, and its fields are read from it directly below.
            var payload = navigationContext.Parameters[NavigationParameterNames.Payload] as ScanTagModalContainer;
            Title = payload.Title;
            ErrorTitle = payload.ErrorTitle;
            SubTitle = payload.SubTitle;
            ErrorMessage = payload.ErrorMessage;

            // A missing token only produces a warning; setup continues and SubscriptionToCancel
            // stays null, so the later disposals skip it.
            if (payload.SubscriptionToken == null)
            {
                MessageBox.Show("Subscription Token was not added", "Save error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            SubscriptionToCancel = payload.SubscriptionToken;
            Function = payload.Callback;
            ButtonText = payload.ButtonText;
            // Scanning starts only after the three subscriptions above are in place, so a received
            // tag or a connection failure reaches this view model.
            _scanTagService.StartScan();

        }

        public string Title
        {
            get => _Title;
            set => SetProperty(ref _Title, value);
        }

        public string ErrorTitle
        {
            get => _ErrorTitle;
            set => SetProperty(ref _ErrorTitle, value);
        }

        public string SubTitle
        {
            get => _SubTitle;
            set => SetProperty(ref _SubTitle, value);
        }

        public string ErrorMessage
        {
            get => _ErrorMessage;
            set => SetProperty(ref _ErrorMessage, value);
        }

        public string ButtonText
        {
            get => _ButtonText;
            set => SetProperty(ref _ButtonText, value);
        }

        public Action Function
        {
            get => _Function;
            set => SetProperty(ref _Function, value);
        }

        /// <summary>
        /// Token for a subscription owned by the caller; it is disposed when the callback button is
        /// pressed, when a Change message arrives, and on Exit.
        /// </summary>
        public SubscriptionToken SubscriptionToCancel { get; set; }

        public DelegateCommand BackCommand => new DelegateCommand(RaiseBackCommand);
        public DelegateCommand OnCallbackClick => new DelegateCommand(RaiseOnCallbackClick);

        private void RaiseBackCommand()
        {
            Exit();
        }

        /// <summary>
        /// The caller's token is disposed before its callback runs, so that subscription is
        /// cancelled first; the pop-up itself stays open.
        /// </summary>
        private void RaiseOnCallbackClick()
        {
            if (SubscriptionToCancel != null)
            {
                SubscriptionToCancel.Dispose();
            }
            Function();
        }

        private void UpdateScanTagModal(ScanTagModalContainer scanTagModalContainer)
        {
            // Show does nothing here because the pop-up is already displayed; Done and Close both
            // tear it down through Exit.
            switch (scanTagModalContainer.Event)
            {
                case ScanTagModalEventEnum.Show:
                    break;
                case ScanTagModalEventEnum.Change:
                    UpdateTextFromScanTagModalContainer(scanTagModalContainer);
                    break;
                case ScanTagModalEventEnum.Error:
                    // Only the message changes; the token stays, so the next tag is still handled.
                    ErrorMessage = scanTagModalContainer.ErrorMessage;
                    break;
                case ScanTagModalEventEnum.Done:
                case ScanTagModalEventEnum.Close:
                    Exit();
                    break;
            }
        }

        private void UpdateTextFromScanTagModalContainer(ScanTagModalContainer payload)
        {
            // Title and SubTitle keep their current text when the message leaves them empty, while
            // ErrorTitle, ErrorMessage, the callback and the button text are always replaced,
            // possibly with null.
            if (!string.IsNullOrEmpty(payload.Title))
            {
                Title = payload.Title;
            }

            ErrorTitle = payload.ErrorTitle;

            // The old token is disposed before any new one is taken; if the message carries none,
            // the reference to the old token is kept.
            if (SubscriptionToCancel != null)
            {
                SubscriptionToCancel.Dispose();
            }

            if (payload.SubscriptionToken != null)
            {
                SubscriptionToCancel = payload.SubscriptionToken;
            }
            if (!string.IsNullOrEmpty(payload.SubTitle))
            {
                SubTitle = payload.SubTitle;
            }

            ErrorMessage = payload.ErrorMessage;
            Function = payload.Callback;
            ButtonText = payload.ButtonText;
        }

        /// <summary>
        /// Scanning restarts after each tag so the next tag can be read without reopening the
        /// pop-up. It restarts before the tag is passed on, so a subscriber that closes the pop-up
        /// cancels the new scan through Exit.
        /// </summary>
        private void TagReceivedEventHandler(string code)
        {
            Console.Beep();
            _scanTagService.StartScan();
            _eventAggregator.GetEvent<TagForHighlightReceivedEvent>().Publish(code);
        }

        private void RaiseCouldNotConnectRFIDEvent(Exception obj)
        {
            // Only the message text changes; the scan is not cancelled and the pop-up stays open.
            ErrorMessage = "Could not connect to RFID pen";
        }

        /// <summary>
        /// Each step undoes part of OnNavigatedTo. Unsubscribe is given the same method references
        /// that were passed to Subscribe.
        /// </summary>
        private void Exit()
        {
            _scanTagService.CancelScan();
            _eventAggregator.GetEvent<ScanTagModalEvent>().Unsubscribe(UpdateScanTagModal);
            _eventAggregator.GetEvent< TagReceivedEvent>().Unsubscribe(TagReceivedEventHandler);
            _eventAggregator.GetEvent<CouldNotConnectRFIDEvent>().Unsubscribe(RaiseCouldNotConnectRFIDEvent);

            if (SubscriptionToCancel != null)
            {
                SubscriptionToCancel.Dispose();
            }

            // Closing comes last, after the scan, the three event subscriptions and the caller's
            // token have all been released.
            ApplicationCommands.CloseScanTagPopUpCommand.Execute(true);
        }
    }
}
