/*
 * Backs a confirm dialog: OK and Cancel each close it through RequestClose with the matching
 * ButtonResult and no parameters, so the caller can tell them apart only by that result.
 */
using System;
using ElneRa.Core.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace ElneRa.Measuring.ViewModels
{
    internal class CaptureIsZeroDialogViewModel : BindableBase, IDialogAware
    {
        public DelegateCommand CancelCommand => new DelegateCommand(RaiseCancelCommand);
        public DelegateCommand OkCommand => new DelegateCommand(RaiseOkCommand);

        private void RaiseOkCommand()
        {
            var result = ButtonResult.OK;

            RequestClose?.Invoke(new DialogResult(result));
        }

        private void RaiseCancelCommand()
        {
            var result = ButtonResult.Cancel;

            RequestClose?.Invoke(new DialogResult(result));
        }

        /// <summary>
        /// Returning true lets the dialog close by any route, not only through these two commands.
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
            var bolt = parameters.GetValue<Bolt>("Elongation");
        }

        public string Title { get; }

        public event Action<IDialogResult> RequestClose;
    }
}
