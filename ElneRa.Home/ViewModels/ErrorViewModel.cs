/*
 * Shows an error text passed in by navigation and offers a way back. On arrival the ErrorMessage
 * payload is read from the navigation parameters and its Message is bound to the view; the OK
 * command asks the shared application commands to navigate to HomeView.
 */
using Prism.Commands;
using Prism.Regions;
using ElneRa.Core;
using ElneRa.Core.Models;
using ElneRa.Core.Services;

namespace ElneRa.Home.ViewModels
{
    public class ErrorViewModel:ViewModelBase
    {
        private string _ErrorMessage;
        public string ErrorMessage
        {
            get => _ErrorMessage;
            set => SetProperty(ref _ErrorMessage, value);
        }
        public ErrorViewModel(IApplicationCommands applicationCommands ) : base(applicationCommands)
        {
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            ErrorMessage errorMessage = navigationContext.Parameters[NavigationParameterNames.Payload] as ErrorMessage;
            ErrorMessage = errorMessage.Message;
        }
        #region Commands
        /// <summary>
        /// A new command object is built each time the property is read.
        /// </summary>
        public DelegateCommand OkCommand => new DelegateCommand(RaiseOkCommand);
        #endregion
        private void RaiseOkCommand()
        {

            ApplicationCommands.NavigateCommand.Execute("HomeView");
        }

   
    }
}
