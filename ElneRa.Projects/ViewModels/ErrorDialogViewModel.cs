/*
 * Dialog view model that shows a message passed in under the "Text" key and closes with an OK
 * result when its OK command runs.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using System;

namespace ElneRa.Projects.ViewModels
{
  class ErrorDialogViewModel : Prism.Mvvm.BindableBase, IDialogAware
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
      // If no listener is attached, the event is null and the command does nothing.
      RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
    }
    public string Title { get; }
    public string Text { get => text; set => SetProperty(ref text, value); }
    public event Action<IDialogResult> RequestClose;
  }
}
