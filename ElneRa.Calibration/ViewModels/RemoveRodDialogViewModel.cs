/*
 * Prism dialog that confirms removing a rod. It receives the rod under the key "Rod" when it
 * opens, lets the user pick a reason and type free text when the reason is Other, and closes
 * through RequestClose. OK returns the chosen reason and text under "RemoveReason" and "Reason";
 * Cancel returns a result with no parameters.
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
    class RemoveRodDialogViewModel : BindableBase, IDialogAware
    {
        /// <summary>
        /// Each read of these properties builds a new command instance.
        /// </summary>
        public DelegateCommand RemoveCommand => new DelegateCommand(RaiseRemoveCommand);
        public DelegateCommand CancelCommand => new DelegateCommand(RaiseCancelCommand);

        private Rod selectedRod;

        public Rod SelectedRod
        {
            get { return selectedRod; }
            set { SetProperty(ref selectedRod, value); }
        }

        private bool _showReason;

        public bool ShowReason
        {
            get => _showReason;
            set => SetProperty(ref _showReason, value);
        }

        private RemoveRodReason _removeReason;

        public RemoveRodReason RemoveReason
        {
            get => _removeReason;
            set
            {
                SetProperty(ref _removeReason, value);
                // ShowReason follows the selection and is true only for Other, so the free-text
                // field is shown only then.
                ShowReason = _removeReason == RemoveRodReason.Other;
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
            // Reason is sent even when RemoveReason is not Other. It is then null if nothing was
            // typed, or holds text left from an earlier Other choice.
            returnResult.Parameters.Add("Reason", Reason);
            RequestClose?.Invoke(returnResult);
        }

        /// <summary>
        /// Always true, so the dialog may close at any time.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // If the caller passes no "Rod" entry, GetValue yields the default, null.
            SelectedRod = parameters.GetValue<Rod>("Rod");
        }

        /// <summary>
        /// Part of IDialogAware; the dialog host reads it for the window title.
        /// </summary>
        public string Title { get; set; }
    }
}
