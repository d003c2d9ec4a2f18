/*
 * Backs a Prism dialog whose only action is acknowledgement: the OK command asks the host to close
 * with ButtonResult.OK. Closing is always allowed, and opening or closing needs no setup.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using System;

namespace ElneRa.Measuring.ViewModels
{
    public class NoEchoViewModel : IDialogAware
    {
        public DelegateCommand OkCommand => new DelegateCommand(RaiseOkCommand);
        private void RaiseOkCommand()
        {
            var r = new DialogResult(ButtonResult.OK);
            // If nothing has subscribed to RequestClose, the ?. invocation does nothing and the
            // dialog stays open.
            RequestClose?.Invoke(r);
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
            
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            
        }

        public string Title { get; }

        public event Action<IDialogResult> RequestClose;

        public NoEchoViewModel()
        {

        }



    }
}
