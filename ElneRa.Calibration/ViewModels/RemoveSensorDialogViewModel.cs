/*
 * Prism dialog that confirms removing a sensor. It receives the sensor under the key "Sensor" when
 * it opens and shows a free-text reason field only when the chosen reason is Other. It closes
 * through RequestClose: OK carries the reason choice and text under "RemoveReason" and "Reason",
 * and Cancel carries no parameters. It also has a bindable IsCurrentSensor flag, which is kept
 * apart from the opening parameters.
 */
using ElneRa.Core.Models.Calibration;
using ElneRa.Core.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;

namespace ElneRa.Calibration.ViewModels
{
    class RemoveSensorDialogViewModel : BindableBase, IDialogAware
    {

        /// <summary>
        /// Each read of these properties builds a new command instance.
        /// </summary>
        public DelegateCommand RemoveCommand => new DelegateCommand(RaiseRemoveCommand);
        public DelegateCommand CancelCommand => new DelegateCommand(RaiseCancelCommand);

        private Sensor selectedSensor;

        public Sensor SelectedSensor
        {
            get { return selectedSensor; }
            set { SetProperty(ref selectedSensor, value); }
        }

        private bool _isCurrentSensor;

        /// <summary>
        /// OnDialogOpened leaves this flag alone, so it stays false unless something assigns it
        /// through this setter.
        /// </summary>
        public bool IsCurrentSensor
        {
            get => _isCurrentSensor;
            set => SetProperty(ref _isCurrentSensor, value);
        }

        private bool _showReason;

        public bool ShowReason
        {
            get => _showReason;
            set => SetProperty(ref _showReason, value);
        }

        private RemoveSensorReason _removeReason;

        public RemoveSensorReason RemoveReason
        {
            get => _removeReason;
            set
            {
                SetProperty(ref _removeReason, value);
                // True only for Other, so the text box appears only for that choice and hides
                // again when another reason is picked.
                ShowReason = _removeReason == RemoveSensorReason.Other;
            }
        }

        private string _reason;

        public string Reason
        {
            get => _reason;
            set
            {
                SetProperty(ref _reason, value);
            }
        }

        public event Action<IDialogResult> RequestClose;


        private void RaiseCancelCommand()
        {
            var returnResult = new DialogResult(ButtonResult.Cancel);
            RequestClose?.Invoke(returnResult);
        }

        private void RaiseRemoveCommand()
        {
            var returnResult = new DialogResult(ButtonResult.OK);
            returnResult.Parameters.Add("RemoveReason", RemoveReason);
            // Keys match the rod dialog's, so a caller can read both results the same way. Reason
            // is included whatever the chosen reason is.
            returnResult.Parameters.Add("Reason", Reason);
            RequestClose?.Invoke(returnResult);
        }

        public bool CanCloseDialog()
        {
            // Always true, so closing is never blocked.
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // If the caller passes no "Sensor" entry, GetValue yields the default, null.
            SelectedSensor = parameters.GetValue<Sensor>("Sensor");
        }

        /// <summary>
        /// Part of IDialogAware; the dialog host reads it for the window title.
        /// </summary>
        public string Title { get; set; }
    }
}
