/*
 * View model for the project-delete confirmation, internal to this assembly. It behaves exactly
 * like the group version: the "title" parameter sets Title, and Delete or Cancel close the dialog
 * with OK or Cancel. ProjectsModule registers it for navigation, not as a dialog.
 */
namespace ElneRa.Projects.ViewModels
{
    using Prism.Commands;
    using Prism.Mvvm;
    using Prism.Services.Dialogs;
    using System;

    class DeleteProjectDialogViewModel : BindableBase, IDialogAware
    {
        public string Title { get; set; }

        public event Action<IDialogResult> RequestClose;

        #region commands
        public DelegateCommand DeleteCommand => new DelegateCommand(RaiseDeleteCommand);
        public DelegateCommand CancelCommand => new DelegateCommand(RaiseCancelCommand);
        #endregion
        
        private void RaiseCancelCommand()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }

        private void RaiseDeleteCommand()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
            
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // GetValue returns the default, null, if "title" was not passed.
            Title = parameters.GetValue<string>("title");
        }
    }
}
