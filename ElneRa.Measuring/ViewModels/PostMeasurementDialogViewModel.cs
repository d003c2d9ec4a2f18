/*
 * Fills a dialog's title, subtitle and warning flag with the outcome of a measurement when the
 * dialog opens. A single capture outside its thresholds takes precedence and is reported on its
 * own. Otherwise the limits of the first bolt's parent group are read through the projects
 * service, the bolts are passed to the alert service together with those limits, and its counts
 * and flags are turned into a multi-line subtitle. The OK and Cancel commands only close the
 * dialog with the matching button result and return no data.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using ElneRa.Core.Events;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace ElneRa.Measuring.ViewModels
{
    public class PostMeasurementDialogViewModel : BindableBase, IDialogAware
    {
        private readonly IProjectsService _projectsService;
        private readonly IBoltAlertService _boltAlertService;
        private string _title;
        private string _subTitle;
        private int _count;
        private bool _showWarning;

        public PostMeasurementDialogViewModel(IProjectsService projectsService, IBoltAlertService boltAlertService)
        {
            _projectsService = projectsService;
            _boltAlertService = boltAlertService;
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public string SubTitle
        {
            get { return _subTitle; }
            set { SetProperty(ref _subTitle, value); }
        }

        public int Count
        {
            get { return _count; }
            set { SetProperty(ref _count, value); }
        }

        public bool ShowWarning
        {
            get { return _showWarning; }
            set { SetProperty(ref _showWarning, value); }
        }

        #region IDialogAware

        public event Action<IDialogResult> RequestClose;

        /// <summary>
        /// Each read of these properties builds a new command instance; both commands only raise
        /// RequestClose.
        /// </summary>
        public DelegateCommand CancelCommand => new DelegateCommand(RaiseCancelCommand);

        public DelegateCommand OkCommand => new DelegateCommand(RaiseOkCommand);

        private void RaiseOkCommand()
        {
            ButtonResult result = ButtonResult.OK;
            RequestClose?.Invoke(new DialogResult(result));
        }

        private void RaiseCancelCommand()
        {
            ButtonResult result = ButtonResult.Cancel;
            RequestClose?.Invoke(new DialogResult(result));
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        /// <summary>
        /// Parameters must carry the bolt collection under the key "MeasureringViewBolts", spelled
        /// as it is here. Unless the threshold branch returns first, that collection must hold at
        /// least one bolt.
        /// </summary>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Cleared first; each warning branch below sets it again.
            ShowWarning = false;
            ObservableCollection<Bolt> measuringViewBolts = parameters.GetValue<ObservableCollection<Bolt>>("MeasureringViewBolts");
            CaptureResult captureOutsideResult = parameters.GetValue<CaptureResult>("CaptureOutSideThreshold");
            // A capture outside its thresholds skips the group analysis entirely. Above-max is
            // checked first, so if both flags are set the dialog reports above maximum.
            if (captureOutsideResult != null && (captureOutsideResult.CaptureAboveMax || captureOutsideResult.CaptureBelowMinimum))
            {
                // Cleared so that no group details appear next to the single-capture title.
                SubTitle = string.Empty;
                if (captureOutsideResult.CaptureAboveMax)
                {
                    ShowWarning = true;
                    Title = "Bolt above maximum specified pre-tension.";
                }
                else
                {
                    ShowWarning = true;
                    Title = "Bolt below minimum specified pre-tension.";
                }
                return;
            }

            // The limits of the first bolt's parent group are applied to every bolt. First()
            // throws on an empty collection.
            ProjectGroup projectGroup = _projectsService.GetProjectGroupFromReference(measuringViewBolts.First().ParentGroupReference);
            BoltTensionResult boltTensionResult = _boltAlertService.AnalyseBoltTension(projectGroup.MaxPretensionForce, projectGroup.MinPretensionForce, projectGroup.MinCharacteristicPretensionForce, projectGroup.SpringConstant, measuringViewBolts);
            // The group is OK only with zero bolts above, zero bolts below and an acceptable
            // characteristic pretension. This path returns without writing SubTitle.
            if (boltTensionResult.BoltAboveMax == 0 && boltTensionResult.BoltBelowMin == 0 && boltTensionResult.CharPretensionIsOk)
            {
                Title = "Bolt group OK. Task is finished.";
                return;
            }

            ShowWarning = true;
            Title = "Bolt group Not OK.";
            StringBuilder stringBuilder = new StringBuilder();
            // The header is added once when either count is nonzero.
            if (boltTensionResult.BoltBelowMin > 0 || boltTensionResult.BoltAboveMax > 0)
            {
                stringBuilder.AppendLine("Individual Bolt Pretension Not OK.");
            }

            if (boltTensionResult.BoltBelowMin > 0)
            {
                stringBuilder.AppendLine($"Number of bolts below minimum acceptable pretension: {boltTensionResult.BoltBelowMin}");
            }


            if (boltTensionResult.BoltAboveMax > 0)
            {
                stringBuilder.AppendLine($"Number of bolts above maximum acceptable pretension: {boltTensionResult.BoltAboveMax}");
            }

            // The characteristic line is left out when there are too few samples. Example: counts
            // 0 and 0 with CharPretensionIsOk false and NotEnoughSamples true give the "Not OK"
            // title with an empty subtitle.
            if (!boltTensionResult.CharPretensionIsOk && !boltTensionResult.NotEnoughSamples)
            {
                stringBuilder.AppendLine("Bolt Group characteristic pretension Not OK.");
            }


            // AppendLine ends every line with a newline, including the last one.
            SubTitle = stringBuilder.ToString();
        }

        #endregion
    }
}
