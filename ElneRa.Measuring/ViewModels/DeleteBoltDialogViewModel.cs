/*
 * Confirms or cancels a bolt deletion in a Prism dialog. The delete command closes the dialog with
 * OK and the cancel command closes it with Cancel, both by raising RequestClose with that result.
 * The title is read from the "title" parameter when the dialog opens.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;

namespace ElneRa.Measuring.ViewModels
{
  internal class DeleteBoltDialogViewModel : BindableBase, IDialogAware
  {
    public event Action<IDialogResult> RequestClose;
    /// <summary>
    /// The expression body builds a new DelegateCommand each time the property is read.
    /// </summary>
    public DelegateCommand DeleteCommand
      => new DelegateCommand(RaiseDeleteCommand);

    public DelegateCommand CancelCommand
     => new DelegateCommand(RaiseCancelCommand);

    private void RaiseCancelCommand()
    {
      ButtonResult buttonResult = ButtonResult.Cancel;
      RequestClose?.Invoke(new DialogResult(buttonResult));
    }

    private void RaiseDeleteCommand()
    {
      ButtonResult buttonResult = ButtonResult.OK;
      RequestClose?.Invoke(new DialogResult(buttonResult));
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
      Title = parameters.GetValue<string>("title");
    }

    public string Title { get; set; }
  }
}
