/*
 * Shows a guide popup before a measurement and keeps the callback that arrives in a
 * ScanTagModalContainer on navigation. Back only closes the popup. The callback button closes it
 * and then runs the callback.
 */
using ElneRa.Core;
using ElneRa.Core.Models;
using ElneRa.Core.Models.Calibration;
using Prism.Commands;
using Prism.Regions;
using System;

namespace ElneRa.Calibration.ViewModels
{
    public class PreMeasurementGuideViewModel : ViewModelBase
    {
        /// <summary>
        /// Public field, replaced on every navigation to this view.
        /// </summary>
        public Action Function;

        public PreMeasurementGuideViewModel(IApplicationCommands applicationCommands) : base(applicationCommands)
        {
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            var container = navigationContext.Parameters[NavigationParameterNames.Payload] as ScanTagModalContainer;
            Function = container.Callback;
        }

        public DelegateCommand BackCommand => new(RaiseBackCommand);

        private void RaiseBackCommand()
        {
            ApplicationCommands.ClosePopUpCommand.Execute(true);
        }

        public DelegateCommand OnCallbackClick => new(RaiseCallbackClickCommand);


        private void RaiseCallbackClickCommand()
        {
            ApplicationCommands.ClosePopUpCommand.Execute(true);
            // Null-conditional, so without a callback the button only closes the popup.
            Function?.Invoke();
        }
    }
}
