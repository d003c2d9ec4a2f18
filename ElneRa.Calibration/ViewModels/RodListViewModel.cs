/*
 * Backs a rod list screen, exposing the calibration service's rod collection, the selected rod and
 * flags that show or hide controls by connectivity and admin permission. Most commands open a
 * scan-tag modal and subscribe one handler to TagForHighlightReceivedEvent. That handler looks up
 * the scanned tag to highlight, retag, add a cloud rod locally or start a new cloud rod, then
 * publishes ScanTagModalEvent with Done or Error. A separate path starts from
 * TagSerialNumberReceivedEvent, opens a capture view and adds the rod once MeasuringResultEvent
 * delivers a result. Changes go to the service's Rods list and its AddRod, RemoveRod and SaveAll
 * calls.
 */
using ElneRa.Calibration.Navigation;
using ElneRa.Core;
using ElneRa.Core.Components;
using ElneRa.Core.Events;
using ElneRa.Core.Extensions;
using ElneRa.Core.Models;
using ElneRa.Core.Models.Calibration;
using ElneRa.Core.Services;
using Prism.Services.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ElneRa.Calibration.ViewModels
{
	internal class RodListViewModel : ViewModelBase
	{
		private readonly Prism.Events.IEventAggregator _eventAggregator;
		private readonly ICalibrationService _calibrationService;
		private readonly IDialogService _dialogService;
		private Identity _identity;
		private bool _isAdmin;
		private bool _canSync;
		private bool _canAdminSync;
		private bool _showAddRodButton;
		private Rod selectedRod;
		private ObservableCollection<Rod> _rods;
		private bool _rodSelected = false;
		private bool _showTag;
		/// <summary>
		/// Starts true while _showTag starts false, so exactly one of the two flags is set from
		/// construction on.
		/// </summary>
		private bool _invertedShowTag = true;

		
		public IApplicationCommands ApplicationCommands { get; }

		public Identity Identity
		{
			get => _identity;
			set => SetProperty(ref _identity, value);
		}

		public bool IsAdmin
		{
			get => _isAdmin;
			set => SetProperty(ref _isAdmin, value);
		}

		public RodListViewModel(
			IApplicationCommands applicationCommands,
			ICalibrationService calibrationService,
			Prism.Events.IEventAggregator eventAggregator,
			IDialogService dialogService,
			IAuthService authService) : base(applicationCommands)
		{
			_eventAggregator = eventAggregator;
			ApplicationCommands = applicationCommands;
			_calibrationService = calibrationService;
			_dialogService = dialogService;

			// CanSync is set before UserAuthenticated runs, because that method reads it to decide
			// ShowAddRodButton.
			CanSync = ConnectivityService.DoWeHaveInternetConnection(1000);

			_eventAggregator.GetEvent<UserAuthenticatedEvent>().Subscribe(UserAuthenticated);
			UserAuthenticated(authService.Identity);
			// Computed once here from the identity current at construction; later
			// UserAuthenticatedEvent calls do not recompute it.
			CanAdminSync = CanSync && _identity != null && _identity.Authenticated;

			Rods = _calibrationService.Rods;

			_eventAggregator.GetEvent<UpdateSettingsEvent>().Subscribe(UpdateSettingsEvent);
			_eventAggregator.GetEvent<TagSerialNumberReceivedEvent>().Subscribe(MeasureRodEvent);
		}

		/// <summary>
		/// A null identity clears the admin flags but leaves the previous Identity value in place;
		/// a non-null one grants admin when its permissions contain "Admin", and shows the add
		/// button only if CanSync is also true.
		/// </summary>
		private void UserAuthenticated(Identity identity)
		{
			if (identity != null)
			{
				Identity = identity;
				IsAdmin = _identity.UserPermissons.Contains("Admin");
				ShowAddRodButton = CanSync && IsAdmin;
			}
			else IsAdmin = ShowAddRodButton = false;
		}

		private void UpdateSettingsEvent()
		{
			// Clearing to null first makes the next assignment a change even when the service
			// returns the same collection instance, so bindings pick up the reloaded list.
			Rods = null;
			Rods = _calibrationService.Rods;
		}

		public Prism.Commands.DelegateCommand RemoveRod
		{
			// Each read builds a new DelegateCommand with no CanExecute predicate, so these
			// commands are always enabled from the view's side.
			get => new Prism.Commands.DelegateCommand(RaiseRemoveRod);
		}

		public Prism.Commands.DelegateCommand AddRodCommand
		{
			get => new Prism.Commands.DelegateCommand(RaiseAddRodCommand);
		}

		public Prism.Commands.DelegateCommand RetagCommand
		{
			get => new Prism.Commands.DelegateCommand(RaiseRetagRodCommand);
		}

		public Prism.Commands.DelegateCommand NewRodCommand
		{
			get => new Prism.Commands.DelegateCommand(RaiseNewRodCommand);
		}

		public Prism.Commands.DelegateCommand ShowTagCommand
		{
			get => new Prism.Commands.DelegateCommand(RaiseShowTag);

		}
		public Prism.Commands.DelegateCommand ScanAndHighlight
		{
			get => new Prism.Commands.DelegateCommand(RaiseScanAndHighlightCommand);
		}

        public bool CanSync
        {
            get => _canSync;
            set
            {
				SetProperty(ref _canSync, value);
			}
        }

		public bool CanAdminSync
		{
			get => _canAdminSync;
			set {
				SetProperty(ref _canAdminSync, value);
			} 
		}

		public bool ShowAddRodButton
		{
			get => _showAddRodButton;
			set {
				SetProperty(ref _showAddRodButton, value);
			} 
		}
		public bool RodSelected
		{
			get => _rodSelected;
			set => SetProperty(ref _rodSelected, value);
		}

		public Rod SelectedRod
		{
			get => selectedRod;
			set => SetProperty(ref selectedRod, value);
		}

		public ObservableCollection<Rod> Rods
		{
			get => _rods;
			set => SetProperty(ref _rods, value);
		}
		
		void RaiseRemoveRod()
        {
			var parameters = new DialogParameters { { "Rod", SelectedRod } };
			_dialogService.ShowDialog("RemoveRodDialog", parameters, RemoveRodCallback);
		}

		public bool ShowTag
		{
			get => _showTag;
			set => SetProperty(ref _showTag, value);
		}

		public bool InvertedShowTag
		{
			get => _invertedShowTag;
			set => SetProperty(ref _invertedShowTag, value);
		}

		void RaiseShowTag()
		{
			// Toggling ShowTag and then deriving InvertedShowTag from it keeps the pair opposite:
			// false/true becomes true/false and back.
			ShowTag = !ShowTag;
			InvertedShowTag = !ShowTag;
		}

		/// <summary>
		/// Only an OK result acts; it wraps SelectedRod in a TrashRod with the dialog's reason enum
		/// description and free-text reason, hands it to the service, drops the rod from the
		/// service list and clears the selection.
		/// </summary>
		void RemoveRodCallback(IDialogResult obj)
		{
			if(obj.Result == ButtonResult.OK)
            {
				TrashRod trashRod = new TrashRod(SelectedRod);
				trashRod.RemoveReason = obj.Parameters.GetValue<RemoveRodReason>("RemoveReason").Description();
				trashRod.Reason = obj.Parameters.GetValue<string>("Reason");
				_calibrationService.RemoveRod(trashRod);
				_calibrationService.Rods.Remove(SelectedRod);
				SelectedRod = null;
            }
		}

		void RaiseRetagRodCommand()
		{
			var container = new ScanTagModalContainer();
			container.Title = "Retagging";
			// Reads SelectedRod without a null check, so the command needs a selected rod.
			container.SubTitle = $"Scan tag for Rod {SelectedRod.SerialNumber} that will replace {SelectedRod.Tag} ";

			// The token travels with the container, so leaving the scan modal removes the handler.
			container.SubscriptionToken = _eventAggregator.GetEvent<TagForHighlightReceivedEvent>().Subscribe(TagNewRodTag);
			ApplicationCommands.ScanTagPopUpCommand.Execute(new Tuple<string, INavigationPayload>("ScanTagModal", container));
		}
		
		void TagNewRodTag(string tag)
		{
			// Unsubscribes first so only the first scanned tag retags the rod; later scans reach
			// no handler.
			_eventAggregator.GetEvent<TagForHighlightReceivedEvent>().Unsubscribe(TagNewRodTag);
			// Finds the rod by the selected rod's current tag, marks it changed, gives it the
			// scanned tag, closes the modal with Done and then saves all rods.
			Rod rod = _calibrationService.Rods.FirstOrDefault(x => x.Tag == SelectedRod.Tag);
			rod.WasChanged = true;
			rod.Tag = tag;
			_eventAggregator.GetEvent<ScanTagModalEvent>().Publish(new ScanTagModalContainer(ScanTagModalEventEnum.Done));
			_calibrationService.SaveAll();
		}

		void RaiseScanAndHighlightCommand()
		{
			var container = new ScanTagModalContainer();
			container.Title = "SCAN ROD TAG";
			container.SubTitle = "Scan and highlight";
			container.SubscriptionToken =_eventAggregator.GetEvent<TagForHighlightReceivedEvent>().Subscribe(TagForHighlightReceivedEventHandler);
			ApplicationCommands.ScanTagPopUpCommand.Execute(new Tuple<string, INavigationPayload>("ScanTagModal", container));
		}
		void TagForHighlightReceivedEventHandler(string code)
		{
			// SingleOrDefault returns null when no rod has the tag and throws if more than one
			// does; a match beeps, becomes the selection and closes the modal.
			var selected = Rods.SingleOrDefault(b => b.Tag == code);
			if(selected != null)
            {
				Console.Beep();
				SelectedRod = Rods.SingleOrDefault(b => b.Tag == code);
                _eventAggregator.GetEvent<ScanTagModalEvent>().Publish(new ScanTagModalContainer(ScanTagModalEventEnum.Done));
			}
			else
            {
                _eventAggregator.GetEvent<ScanTagModalEvent>().Publish(new ScanTagModalContainer(ScanTagModalEventEnum.Error)
                { ErrorMessage = "Sensor tag not found" });
            }
        }
		/// <summary>
		/// Holds the rod between MeasureRodEvent and its measurement result. A second tag and serial
		/// pair arriving before the result replaces it.
		/// </summary>
		Rod rod;
		void RaiseNewRodCommand()
		{
			var container = new ScanTagModalContainer();
			container.Title = "SCAN ROD TAG";
			container.SubTitle = "Add new cloud rod";
			container.SubscriptionToken =_eventAggregator.GetEvent<TagForHighlightReceivedEvent>().Subscribe(TagForNewRodReceivedEventHandler);
			ApplicationCommands.ScanTagPopUpCommand.Execute(new Tuple<string, INavigationPayload>("ScanTagModal", container));
		}

        /// <summary>
        /// A tag already used by any cloud rod is refused with an error; otherwise a Rod holding
        /// only that tag goes to the NewRodView popup after the scan modal closes.
        /// </summary>
        void TagForNewRodReceivedEventHandler(string tag)
		{
			if (!_calibrationService.CloudRods.Any(x => x.Tag == tag))
			{
				var newRod = new Rod() { Tag = tag };
				var container = new RodViewContainer()
				{
					Rod = newRod,
				};
				_eventAggregator.GetEvent<ScanTagModalEvent>().Publish(new ScanTagModalContainer(ScanTagModalEventEnum.Done));
				ApplicationCommands.PopUpCommand.Execute(new Tuple<string, INavigationPayload>("NewRodView", container));
			}
			else
			{
				_eventAggregator.GetEvent<ScanTagModalEvent>().Publish(new ScanTagModalContainer(ScanTagModalEventEnum.Error)
				{ ErrorMessage = "Rod tag used on rod" });
			}
		}
		
		void MeasureRodEvent(TagSerial tagSerial)
		{
			// 150 is the starting approximate length given to the capture view; the measured
			// length replaces it when the result arrives.
			rod = new Rod()
			{
				SerialNumber = tagSerial.SerialNumber,
				Tag = tagSerial.Tag,
				ApxLength = 150
			};
			CalibrationMeasuringNavigationContainer container = new CalibrationMeasuringNavigationContainer();
			container.CodeForMeasurement = tagSerial.Tag;
			container.Title = "Rod : " + rod.DisplayName;
			container.ApxLength = rod.ApxLength;

			// Subscribed per measurement and removed again by RaiseMeasurementResult, pairing one
			// result with the rod stored in the rod field.
			_eventAggregator.GetEvent<MeasuringResultEvent>().Subscribe(RaiseMeasurementResult);
			ApplicationCommands.MainViewPopUpCommand.Execute(new Tuple<string, INavigationPayload>("CalibrationCaptureView", container));
		}

		void RaiseMeasurementResult(Core.Events.MeasuringResult measuringResult)
		{
			// Unsubscribing first means one measurement result is consumed per MeasureRodEvent.
			_eventAggregator.GetEvent<MeasuringResultEvent>().Unsubscribe(RaiseMeasurementResult);
			rod.Mesurment = measuringResult;
            
            rod.ApxLength = measuringResult.Length;
			// A rod whose tag or serial number already appears in Rods is not added; the method
			// returns before AddRod and before the close command. A new rod is added and the
			// capture popup is closed with false.
			if (Rods.Any(x => x.Tag == rod.Tag))
				return;
			else
            {
				if (Rods.Any(x => x.SerialNumber == rod.SerialNumber))
					return;
				_calibrationService.AddRod(rod);
				ApplicationCommands.CloseMainViewPopUpCommand.Execute(false);
			}
		}

		void RaiseAddRodCommand()
		{
			var container = new ScanTagModalContainer();
			container.Title = "SCAN ROD TAG";
			container.SubTitle = "Add Cloud rod";
			container.SubscriptionToken = _eventAggregator.GetEvent<TagForHighlightReceivedEvent>().Subscribe(RaiseAddCloudRodToLocalRodEventHandler);
			ApplicationCommands.ScanTagPopUpCommand.Execute(new Tuple<string, INavigationPayload>("ScanTagModal", container));
		}

		/// <summary>
		/// Rejects a tag already in the local list; otherwise copies the matching cloud rod into
		/// the local Rods and saves, or reports the tag as not found when no cloud rod has it.
		/// </summary>
		void RaiseAddCloudRodToLocalRodEventHandler(string tag)
		{
			if (_calibrationService.Rods.Any(x => x.Tag == tag))
				_eventAggregator.GetEvent<ScanTagModalEvent>().Publish(new ScanTagModalContainer(ScanTagModalEventEnum.Error)
				{ ErrorMessage = "Rod tag alredy Added" });
			else
			{
				var rod = _calibrationService.CloudRods.FirstOrDefault(x => x.Tag == tag);
				if (rod != null)
				{
					_calibrationService.Rods.Add(rod);
					_calibrationService.SaveAll();
					_eventAggregator.GetEvent<ScanTagModalEvent>().Publish(new ScanTagModalContainer(ScanTagModalEventEnum.Done));
				}
				else
					_eventAggregator.GetEvent<ScanTagModalEvent>().Publish(new ScanTagModalContainer(ScanTagModalEventEnum.Error)
					{ ErrorMessage = "Rod tag not found" });
			}
		}
	}
}
