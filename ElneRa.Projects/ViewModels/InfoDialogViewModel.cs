/*
 * Dialog view model that shows the message passed under the "Text" key and closes with an OK
 * result from its OK command.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;

namespace ElneRa.Projects.ViewModels
{
    class InfoDialogViewModel : BindableBase, IDialogAware
    {
        private string text;

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        { }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            Text = parameters.GetValue<string>("Text");
        }

        public DelegateCommand OkCommand => new DelegateCommand(RaiseOkCommand);
        private void RaiseOkCommand()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }
        public string Title { get;}
        /// <summary>
        /// SetProperty raises change notification, so the text set in OnDialogOpened reaches the
        /// bound view.
        /// </summary>
        public string Text { get => text; set => SetProperty(ref text, value); }
        public event Action<IDialogResult> RequestClose;
    }
}
