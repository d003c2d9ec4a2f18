/*
 * Confirmation dialog for leaving a project: the leave command closes with OK and the cancel
 * command closes with Cancel, so the caller tells the choice apart by the button result.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using System;

namespace ElneRa.Projects.ViewModels
{
  public class ExitProjectViewModel : Prism.Mvvm.BindableBase, IDialogAware
  {
    public DelegateCommand LeaveCommand => new DelegateCommand(RaiseLeaveCommand);
    public DelegateCommand CancelCommand => new DelegateCommand(RaiseCancelCommand);

    private void RaiseCancelCommand()
    {
      RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
    }

    private void RaiseLeaveCommand()
    {
      RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
    }

    public bool CanCloseDialog()
    {
      return true;
    }

    public void OnDialogClosed()
    { }

    public void OnDialogOpened(IDialogParameters parameters)
    {
      // Reads the lowercase "title" key, and the Title setter raises no change notification.
      Title = parameters.GetValue<string>("title");
    }

    public string Title { get; set; }

    public event Action<IDialogResult> RequestClose;
  }
}
