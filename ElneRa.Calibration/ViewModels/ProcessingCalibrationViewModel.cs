/*
 * Shows a calibration in progress with a 60-second timeout. Each navigation to the view clears
 * Timeout and starts a new timer. If the tick arrives before the user leaves, Timeout turns true
 * and the timer is dropped. Leaving stops any running timer, and the back command publishes
 * AbortCalibrationEvent.
 */
using ElneRa.Core;
using ElneRa.Core.Events;
using ElneRa.Core.Models;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Windows.Threading;

namespace ElneRa.Calibration.ViewModels
{
    public class ProcessingCalibrationViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;

        private DispatcherTimer _timer;

        private bool _timeout;
        public bool Timeout
        {
            get => _timeout;
            set => SetProperty(ref _timeout, value);
        }

        public ProcessingCalibrationViewModel(IApplicationCommands applicationCommands, IEventAggregator eventAggregator) : base(applicationCommands)
        {
            _eventAggregator = eventAggregator;
        }

        public DelegateCommand BackCommand => new(RaiseBackCommand);

        private void RaiseBackCommand()
        {
            _eventAggregator.GetEvent<AbortCalibrationEvent>().Publish();
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            Timeout = false;
            // A DispatcherTimer ticks on its dispatcher's thread, so the Timeout setter and its
            // change notice run on the UI thread.
            _timer = new DispatcherTimer(DispatcherPriority.Normal) { Interval = TimeSpan.FromSeconds(60) };
            _timer.Tick += Callback;
            _timer.Start();
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {

            if (_timer is not null)
            {
                _timer.Stop();
                _timer = null;
            }

        }

        private void Callback(object sender, EventArgs e)
        {
            Timeout = true;
            // Stopped and cleared on the first tick, so Timeout is set once per navigation and
            // OnNavigatedFrom then finds null and skips the stop.
            _timer.Stop();
            _timer = null;
        }
    }
}
