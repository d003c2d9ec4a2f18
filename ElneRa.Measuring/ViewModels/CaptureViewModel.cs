/*
 * Drives one bolt measurement screen. It either shows a stored elongation read-only, or runs a
 * live session with the measuring device through Max2Thread and mirrors its readings, waveform and
 * device parameters into bindable properties. OnNavigatedTo picks the path: view-only, or
 * SetupData, SetupReferenceAndClamping and StartThread. The session reports through UpdateFromMax2
 * and finishes in Max2ThreadCompleted, which stores the elongation, saves projects, then goes to
 * the pre-measure view, opens the comment dialog or publishes CaptureDoneEvent; the dialog can
 * hand over to the camera, where StopCapture stamps and saves a photo before publishing.
 * _captureResult collects the clamping verdict and is what CaptureDoneEvent carries;
 * PreMeasureCode switches finishing and cancelling to the pre-measure routes.
 */
using ElneRa.Core;
using ElneRa.Core.Events;
using ElneRa.Core.Hardware.Max2;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using ElneRa.Measuring.Navigation;
using LiveCharts;
using OxyPlot;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using SixLabors.Fonts;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Brush = System.Windows.Media.Brush;
using Point = System.Windows.Point;
using Color = SixLabors.ImageSharp.Color;
using FontFamily = SixLabors.Fonts.FontFamily;
using FontStyle = SixLabors.Fonts.FontStyle;
using SystemFonts = SixLabors.Fonts.SystemFonts;
using TextOptions = SixLabors.Fonts.TextOptions;
using Image = SixLabors.ImageSharp.Image;

namespace ElneRa.Measuring.ViewModels
{
    /// <summary>
    /// The instance is reused across navigations, so OnNavigatedTo and SetupData reset the
    /// per-visit state each time instead of relying on construction.
    /// </summary>
    public class CaptureViewModel : ViewModelBase
    {
        /// <summary>
        /// Brushes for the correlation bands chosen in the Correlation setter, built once in the
        /// constructor.
        /// </summary>
        private readonly Brush Green;
        private readonly Brush Yellow;
        private readonly Brush Red;

        private readonly IDialogService _dialogService;
        private readonly IMax2Serial _max2Serial;
        private readonly ISettingsService _settingsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IProjectsService _projectsService;
        private readonly IAuditInfoService _auditInfoService;
        private readonly ICameraService _cameraService;
        /// <summary>
        /// The live measuring session, null when none is running. StartThread creates it, and
        /// cancel or a stored result clears it, so every call made through ?. is skipped while no
        /// session exists.
        /// </summary>
        private Max2Thread _max2Thread;
        /// <summary>
        /// Set by the two capture commands and read in Max2ThreadCompleted to choose between the
        /// comment dialog and publishing CaptureDoneEvent at once.
        /// </summary>
        private bool _CommentAfterCapture;
        /// <summary>
        /// Non-null marks a pre-measure visit: success goes to PreMeasureView, cancel goes to
        /// HomeView, and the capture-and-comment option is hidden.
        /// </summary>
        private string PreMeasureCode;

        /// <summary>
        /// Carried by CaptureDoneEvent; a new one is made on each navigation, and UpdateFromMax2
        /// sets its above-max and below-minimum flags.
        /// </summary>
        private CaptureResult _captureResult;

        public Project Project { get; set; }
        public ProjectGroup ParentGroup { get; set; }
        public Core.Models.Bolt BoltInView { get; set; }

        public Elongation CurrentElongation { get; set; }

        public CaptureViewModel(IApplicationCommands applicationCommands,
            IDialogService dialogService,
            IMax2Serial max2Serial,
            ISettingsService settingsService,
            IEventAggregator eventAggregator,
            IProjectsService projectsService,
            IAuditInfoService auditInfoService,
            ICameraService cameraService) : base(applicationCommands)
        {
            Green = new BrushConverter().ConvertFrom("#5cb700") as SolidColorBrush;
            Yellow = new BrushConverter().ConvertFrom("#edc600") as SolidColorBrush;
            Red = new BrushConverter().ConvertFrom("#B70000") as SolidColorBrush;
            // Starts on the red brush. This matches the initial correlation of 55 set below, which
            // also falls in the red band.
            _barColor = Red;

            _dialogService = dialogService;
            _max2Serial = max2Serial;
            _settingsService = settingsService;
            _eventAggregator = eventAggregator;
            _projectsService = projectsService;
            _auditInfoService = auditInfoService;
            _cameraService = cameraService;


            // Must exist before Correlation is assigned, because that setter clears and refills
            // this collection.
            CorrelationValues = new ChartValues<double>();
            Correlation = 55.0;
            AdvancedOptionsEnabled = false;
        }

        /// <summary>
        /// Frame callback for the camera; the latest frame kept in VideoFrame is what StopCapture
        /// stamps and saves.
        /// </summary>
        private void ShowImage(BitmapImage bi)
        {
            VideoFrame = bi;
        }

        #region File laying data
        private bool _IsValid;

        public bool IsValid
        {
            get { return _IsValid; }
            set
            {
                SetProperty(ref _IsValid, value);
            }
        }

        private double _length;

        public double Length
        {
            get { return _length; }
            set
            {
                SetProperty(ref _length, value);
            }
        }

        private double _calculated;

        public double Calculated
        {
            get { return _calculated; }
            set
            {
                SetProperty(ref _calculated, value);
                // Keeps the display string in step. {0:F} gives fixed-point with the culture's
                // default decimals, so 1.2345 shows as 1.23 followed by the unit from settings.
                CalculatedString = string.Format("{0:F} {1}", value, _settingsService.Unit);
            }
        }

        /// <summary>
        /// Added to the device length on a reference capture and subtracted otherwise, both in
        /// Max2ThreadCompleted; SetupData sets it to zero for each live session.
        /// </summary>
        private double _Correction;

        private bool _advancedOptionsEnabled;
        public bool AdvancedOptionsEnabled
        {
            get { return _advancedOptionsEnabled; }
            set { SetProperty(ref _advancedOptionsEnabled, value); }
        }

        private double _gate;
        public double Gate
        {
            get { return _gate; }
            set
            {
                SetProperty(ref _gate, value);
                // Pushes the value to the running session. When the value came from the session
                // through UpdateFromMax2, this sends the same number back; Threshold, Delay, Range
                // and Gain behave the same way.
                _max2Thread?.SetGate(value);
            }
        }

        private double _threshold;
        public double Threshold
        {
            get { return _threshold; }
            set
            {
                SetProperty(ref _threshold, value);
                _max2Thread?.SetThreshold(value);
            }
        }

        private string _polarity;
        public string Polarity
        {
            get { return _polarity; }
            set
            {
                SetProperty(ref _polarity, value);
            }
        }

        private string _boltName;
        public string BoltName
        {
            get { return _boltName; }
            set
            {
                SetProperty(ref _boltName, value);
            }
        }

        private string _BoltLastMeasurement;
        public string BoltLastMeasurement
        {
            get { return _BoltLastMeasurement; }
            set
            {
                SetProperty(ref _BoltLastMeasurement, value);
            }
        }
        private string _Max2Message;

        public string Max2Message
        {
            get { return _Max2Message; }
            set { SetProperty(ref _Max2Message, value); }
        }

        private DataPoint[] _currentDataPoints = null;
        public DataPoint[] CurrentDataPoints
        {
            get { return _currentDataPoints; }
            set
            {
                SetProperty(ref _currentDataPoints, value);
            }
        }

        private DataPoint[] _ReferenceDataPoints = null;
        public DataPoint[] ReferenceDataPoints
        {
            get { return _ReferenceDataPoints; }
            set { SetProperty(ref _ReferenceDataPoints, value); }
        }
        private double _PlotLength;

        public double PlotLength
        {
            get { return _PlotLength; }
            set { SetProperty(ref _PlotLength, value); }
        }

        /// <summary>
        /// A reference capture plots from zero, later captures from the bolt's reference length,
        /// and UpdateFromMax2 sets PlotLength to Offset + Length. It reads BoltInView, so a bolt
        /// must be set.
        /// </summary>
        private double Offset { get => ReferenceCapture ? 0.0 : BoltInView.ReferenceLength; }

        private Point? _trigger;
        public Point? Trigger
        {
            get { return _trigger; }
            set { SetProperty(ref _trigger, value); }
        }

        private ChartValues<double> _CorrelationValues;

        public ChartValues<double> CorrelationValues
        {
            get { return _CorrelationValues; }
            set
            {
                SetProperty(ref _CorrelationValues, value);
            }
        }

        private Brush _barColor;

        public Brush BarColor
        {
            get { return _barColor; }
            set { SetProperty(ref _barColor, value); }
        }

        private double _correlation;
        public double Correlation
        {
            get { return _correlation; }
            set
            {
                SetProperty(ref _correlation, value);
                // The gauge is bound to a one-value collection, so the old value is removed before
                // the new one goes in.
                CorrelationValues.Clear();
                CorrelationValues.Add(value);
                // Bands: 80 and above is green, 60 up to below 80 is yellow, and below 60 is red.
                // For example, 72.5 selects yellow.
                if (_correlation >= 80.0)
                    BarColor = Green;
                if (_correlation < 80.0 && _correlation >= 60.0)
                    BarColor = Yellow;
                if (_correlation < 60.0)
                    BarColor = Red;
            }
        }

        private double _temperature;
        public double Temperature
        {
            get { return _temperature; }
            set { SetProperty(ref _temperature, value); }
        }

        #endregion

        #region Delay
        private bool _ShowDelayInfo;

        public bool ShowDelayInfo
        {
            get { return _ShowDelayInfo; }
            set
            {
                SetProperty(ref _ShowDelayInfo, value);
            }
        }

        private double _delay;
        public double Delay
        {
            get { return _delay; }
            set
            {
                SetProperty(ref _delay, value);
                _max2Thread?.SetDelay(value);
            }
        }
        #endregion Delay

        #region Width
        private bool _showWidthInfo;

        public bool ShowWidthInfo
        {
            get { return _showWidthInfo; }
            set
            {
                SetProperty(ref _showWidthInfo, value);
            }
        }

        private double _range;

        public double Range
        {
            get { return _range; }
            set
            {
                SetProperty(ref _range, value);
                _max2Thread?.SetRange(value);
            }
        }
        #endregion Width

        #region GAIN
        private bool _showGainInfo;

        public bool ShowGainInfo
        {
            get { return _showGainInfo; }
            set { SetProperty(ref _showGainInfo, value); }
        }

        private double _gain;
        public double Gain
        {
            get { return _gain; }
            set
            {
                SetProperty(ref _gain, value);
                _max2Thread?.SetGain(value);
            }
        }
        #endregion GAIN

        private string _calculatedString;

        public string CalculatedString
        {
            get { return _calculatedString; }
            set { SetProperty(ref _calculatedString, value); }
        }

        private double _springConstantCalculated;
        public double SpringConstantCalculated
        {
            get { return _springConstantCalculated; }
            set { SetProperty(ref _springConstantCalculated, value); }
        }

        private bool _hasSpringConstant;
        public bool HasSpringConstant
        {
            get { return _hasSpringConstant; }
            set { SetProperty(ref _hasSpringConstant, value); }
        }

        private bool _showClampingForce;
        public bool ShowClampingForce
        {
            get { return _showClampingForce; }
            set { SetProperty(ref _showClampingForce, value); }
        }

        private string _ClampingText;
        public string ClampingText
        {
            get { return _ClampingText; }
            set { SetProperty(ref _ClampingText, value); }
        }

        private bool _ClampingOk;
        public bool ClampingOk
        {
            get { return _ClampingOk; }
            set { SetProperty(ref _ClampingOk, value); }
        }
        private bool _canNavigateBack;
        public bool CanNavigateBack
        {
            get { return _canNavigateBack; }
            set { SetProperty(ref _canNavigateBack, value); }
        }

        private bool _canNavigateForward;
        public bool CanNavigateForward
        {
            get { return _canNavigateForward; }
            set { SetProperty(ref _canNavigateForward, value); }
        }

        private bool _ReferenceCapture;

        public bool ReferenceCapture
        {
            get { return _ReferenceCapture; }
            set { SetProperty(ref _ReferenceCapture, value); }
        }

        private bool _CanCapture;

        public bool CanCapture
        {
            get { return _CanCapture; }
            set { SetProperty(ref _CanCapture, value); }
        }

        private bool _ViewOnly;

        public bool ViewOnly
        {
            get { return _ViewOnly; }
            set { SetProperty(ref _ViewOnly, value); }
        }

        private bool _ShowCaptureAndComment;

        public bool ShowCaptureAndComment
        {
            get { return _ShowCaptureAndComment; }
            set { SetProperty(ref _ShowCaptureAndComment, value); }
        }

        private bool showAutoset;

        public bool ShowAutoset
        {
            get { return showAutoset; }
            set { SetProperty(ref showAutoset, value); }
        }

        private bool _DoingCapture;
        private BitmapImage _videoFrame;

        public bool DoingCapture
        {
            get { return _DoingCapture; }
            set { SetProperty(ref _DoingCapture, value); }
        }

        public BitmapImage VideoFrame
        {
            get { return _videoFrame; }
            set { SetProperty(ref _videoFrame, value); }
        }

        /// <summary>
        /// Each expression-bodied command property builds a new DelegateCommand on every read. None
        /// is given a CanExecute, so the command itself never disables a button.
        /// </summary>
        public DelegateCommand ToggleAdvancedModeCommand => new DelegateCommand(RaiseToggleAdvancedModeCommand);
        public DelegateCommand GateDownCommand => new DelegateCommand(RaiseGateDownCommand);
        public DelegateCommand GateUpCommand => new DelegateCommand(RaiseGateUpCommand);
        public DelegateCommand ThresholdDownCommand => new DelegateCommand(RaiseThresholdDownCommand);
        public DelegateCommand ThresholdUpCommand => new DelegateCommand(RaiseThresholdUpCommand);
        public DelegateCommand NegativePolarityCommand => new DelegateCommand(RaisePolarityDownCommand);
        public DelegateCommand PositivePolarityCommand => new DelegateCommand(RaisePolarityUpCommand);

        public DelegateCommand ShowDelayInfoCommand => new DelegateCommand(RaiseShowDelayInfo);
        public DelegateCommand DelayDownCommand => new DelegateCommand(RaiseDelayDownCommand);
        public DelegateCommand DelayUpCommand => new DelegateCommand(RaiseDelayUpCommand);

        public DelegateCommand ShowWidthInfoCommand => new DelegateCommand(RaiseShowWidthInfo);
        public DelegateCommand RangeDownCommand => new DelegateCommand(RaiseRangeDownCommand);
        public DelegateCommand RangeUpCommand => new DelegateCommand(RaiseRangeUpCommand);

        public DelegateCommand ShowGainInfoCommand => new DelegateCommand(RaiseShowGainInfoCommand);
        public DelegateCommand GainDownCommand => new DelegateCommand(RaiseGainDownCommand);
        public DelegateCommand GainUpCommand => new DelegateCommand(RaiseGainUpCommand);

        public DelegateCommand CancelCommand => new DelegateCommand(RaiseCancelCommand);
        public DelegateCommand BackCommand => new DelegateCommand(RaiseBackCommand);
        public DelegateCommand NavigateBackCommand => new DelegateCommand(RaiseNavigateBackCommand);
        public DelegateCommand NavigateForwardCommand => new DelegateCommand(RaiseNavigateForwardCommand);

        public DelegateCommand CaptureCommand => new DelegateCommand(RaiseCaptureCommand);
        public DelegateCommand CaptureAndCommentCommand => new DelegateCommand(RaiseCaptureAndCommentCommand);
        public DelegateCommand AutoSetCommand => new DelegateCommand(RaiseAutoSetCommand);

        public DelegateCommand ExitTakePicture => new DelegateCommand(RaiseExitTakePicture);

        private void RaiseToggleAdvancedModeCommand()
        {
            AdvancedOptionsEnabled = !AdvancedOptionsEnabled;
        }

        /// <summary>
        /// Step commands only ask the session for a new value. The Gate property changes later,
        /// when UpdateFromMax2 sees the session's value differ. Gate and delay move by 0.2 per
        /// press and threshold by 1. Without a session these commands do nothing.
        /// </summary>
        private void RaiseGateDownCommand()
        {
            _max2Thread?.SetGate(Gate - 0.2);
        }

        private void RaiseGateUpCommand()
        {
            _max2Thread?.SetGate(Gate + 0.2);
        }

        private void RaiseThresholdDownCommand()
        {
            _max2Thread?.SetThreshold(Threshold - 1.0);
        }

        private void RaiseThresholdUpCommand()
        {
            _max2Thread?.SetThreshold(Threshold + 1.0);
        }

        /// <summary>
        /// Polarity is sent as -1 or 1; the Polarity text shown is whatever the session reports
        /// back.
        /// </summary>
        private void RaisePolarityDownCommand()
        {
            _max2Thread?.SetPolarity(-1.0);
        }

        private void RaisePolarityUpCommand()
        {
            _max2Thread?.SetPolarity(1.0);
        }

        private void RaiseShowDelayInfo()
        {
            ShowDelayInfo = !ShowDelayInfo;
        }

        private void RaiseDelayDownCommand()
        {
            _max2Thread?.SetDelay(Delay - 0.2);
        }

        private void RaiseDelayUpCommand()
        {
            _max2Thread?.SetDelay(Delay + 0.2);
        }

        private void RaiseShowWidthInfo()
        {
            ShowWidthInfo = !ShowWidthInfo;
        }

        private void RaiseRangeDownCommand()
        {
            _max2Thread?.SetRange(Range - 7.671);
        }

        private void RaiseRangeUpCommand()
        {
            _max2Thread?.SetRange(Range + 7.671);
        }

        private void RaiseShowGainInfoCommand()
        {
            ShowGainInfo = !ShowGainInfo;
        }

        /// <summary>
        /// The gain step comes from settings and starts from the backing field, which follows the
        /// session's gain.
        /// </summary>
        private void RaiseGainDownCommand()
        {
            _max2Thread?.SetGain(_gain - _settingsService.GainStep);
        }

        private void RaiseGainUpCommand()
        {
            _max2Thread?.SetGain(_gain + _settingsService.GainStep);
        }

        /// <summary>
        /// Cancels and drops the session, clears the message and gauge, then leaves. A pre-measure
        /// goes home; otherwise CaptureCancelledEvent is published before returning to
        /// MeasuringView.
        /// </summary>
        private void RaiseCancelCommand()
        {
            if (_max2Thread != null)
            {
                _max2Thread.CancelAsync();
                _max2Thread = null;
            }
            Max2Message = null;
            CorrelationValues.Clear();
            if (PreMeasureCode != null)
            {
                ApplicationCommands.NavigateCommand.Execute("HomeView");
            }
            else
            {
                _eventAggregator.GetEvent<CaptureCancelledEvent>().Publish();
                ApplicationCommands.NavigateCommand.Execute("MeasuringView");
            }

        }

        private void RaiseBackCommand()
        {
            // Returns to the bolt's detail view with the bolt as payload.
            var container = new BoltDetailsNavigationContainer(BoltInView);
            ApplicationCommands.NavigateWithPayloadCommand.Execute(new Tuple<string, INavigationPayload>("BoltDetailsView", container));
        }

        /// <summary>
        /// Moves to the previous stored elongation by navigating to this same view with a new
        /// payload; OnNavigatedTo then shows it read-only.
        /// </summary>
        private void RaiseNavigateBackCommand()
        {
            var container = GetTarget(-1);
            ApplicationCommands.NavigateWithPayloadCommand.Execute(new Tuple<string, INavigationPayload>("CaptureView", container));
        }


        private void RaiseNavigateForwardCommand()
        {
            var container = GetTarget(1);
            ApplicationCommands.NavigateWithPayloadCommand.Execute(new Tuple<string, INavigationPayload>("CaptureView", container));
        }

        /// <summary>
        /// Finds the current elongation by comparing Graph arrays by reference, and falls back to
        /// index 0 if none matches. It then takes the neighbour at index + move: with three
        /// elongations and the current one at index 1, move -1 gives index 0. Callers must keep
        /// index + move inside the list, which OnNavigatedTo supports by clearing CanNavigateBack
        /// at the first entry and CanNavigateForward at the last.
        /// </summary>
        private CaptureNavigationContainer GetTarget(int move)
        {
            var measurements = BoltInView.Elongations.ToArray();

            int index = 0;
            for (int i = 0; i < measurements.Length; i++)
            {
                if (measurements[i].Graph == CurrentElongation.Graph)
                {
                    index = i;
                    break;
                }
            }

            var container = new CaptureNavigationContainer();
            container.Bolt = BoltInView;
            var idx = index + move;
            container.Measurement = measurements[idx];

            return container;
        }

        /// <summary>
        /// Asks the running session for a capture; the result arrives later in Max2ThreadCompleted.
        /// A session must exist, since _max2Thread is used here without a null check.
        /// </summary>
        private void RaiseCaptureCommand()
        {
            _CommentAfterCapture = false;
            _max2Thread.Capture();
            CorrelationValues.Clear();
        }

        private void RaiseCaptureAndCommentCommand()
        {
            _CommentAfterCapture = true;
            _max2Thread.Capture();
            CorrelationValues.Clear();
        }

        /// <summary>
        /// Auto-set is passed on only for a reference capture, the same case in which SetupData
        /// shows the button.
        /// </summary>
        private void RaiseAutoSetCommand()
        {
            if (ReferenceCapture)
            {
                _max2Thread.AutoSet = true;
            }
        }

        /// <summary>
        /// Ends the preview: the camera's stop runs StopCapture, which saves the last frame shown.
        /// </summary>
        private void RaiseExitTakePicture()
        {
            DoingCapture = false;
            _cameraService.Stop();
        }


        #region workerthread

        /// <summary>
        /// Completion handler of the session. An error goes to Max2Message and a cancellation ends
        /// quietly; only a true result is stored. A reference capture reading zero stops before
        /// anything is stored and asks the user through CaptureIsZeroDialog. Otherwise the
        /// session's gain, delay and range go onto the bolt, the elongation is added, the project
        /// version is raised and all is saved. Only then does control go to the pre-measure view,
        /// the comment dialog or CaptureDoneEvent.
        /// </summary>
        private void Max2ThreadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                var thread = sender as Max2Thread;
                if (thread == null) throw new ArgumentException("in Max2ThreadCompleted the tread is null");
                if (e.Error != null)
                {
                    Max2Message = e.Error.Message;
                    return;
                }
                if (e.Cancelled == true)
                {
                    return;
                }

                // The result is unboxed as bool, so a non-bool result throws and lands in the
                // catch below.
                if ((bool)e.Result)
                {
                    if (ReferenceCapture)
                    {
                        Length = thread.Length.GetValueOrDefault(0.0) + _Correction;
                    }
                    else
                    {
                        Length = thread.Length.GetValueOrDefault(0.0) - _Correction;
                    }

                    // Exact comparison: only a result of 0.0 counts as zero, including a missing
                    // Length that GetValueOrDefault turns into 0 before the correction is added.
                    if (ReferenceCapture && Length == 0.0)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(ShowZeroValueDialog));
                        return;
                    }
                    // The absolute value is taken, so a negative correlation is shown and stored
                    // as its magnitude.
                    Correlation = Math.Abs(thread.Correlation.GetValueOrDefault(0.0));
                    Temperature = thread.Temperature.GetValueOrDefault(0.0);

                    // The parameters go onto the bolt first, because AddElongation is passed these
                    // bolt values.
                    BoltInView.Correction = _Correction;
                    BoltInView.Gain = thread.Gain;
                    BoltInView.Delay = thread.Delay;
                    BoltInView.Range = thread.Range;

                    if (ReferenceCapture)
                    {
                        // Only a reference capture, a bolt with no measurements yet, also stores
                        // the session's reference waveform.
                        BoltInView.AddReferenceGraph(thread.Reference);
                    }
                    BoltInView.AddElongation(Length, thread.Graph, Correlation, BoltInView.Gain, BoltInView.Delay, BoltInView.Range, Temperature, thread.Overlay, _auditInfoService.AuditString);
                    if (Project != null) Project.Version++;
                    _projectsService.SaveAll();

                    // The session is dropped once its result is stored, so step and capture
                    // commands have no session until StartThread runs again.
                    _max2Thread = null;

                    if (PreMeasureCode != null)
                    {
                        PremeasureContainer p = new PremeasureContainer
                        {
                            Bolt = BoltInView
                        };
                        ApplicationCommands.NavigateWithPayloadCommand.Execute(new Tuple<string, INavigationPayload>("PreMeasureView", p));
                    }
                    else
                    {
                        if (_CommentAfterCapture)
                        {
                            // Invoke runs the dialog on the application's dispatcher thread, where
                            // WPF dialogs must be shown.
                            Application.Current.Dispatcher.Invoke(new Action(ShowCommentDialog));
                        }
                        else
                        {
                            _eventAggregator.GetEvent<CaptureDoneEvent>().Publish(_captureResult);
                        }
                    }
                }
            }
            catch (Exception ex) //Crashes the application if not handled
            {
                // Exceptions are logged and shown in Max2Message with their stack trace instead of
                // leaving the handler.
                Logger.Log("In the maxII thread we got an error ", ex);
                Max2Message = $"{ex.Message} {Environment.NewLine} {ex.StackTrace}";
            }
        }

        /// <summary>
        /// The dialog receives the bolt under the key Elongation, and its callback decides whether
        /// a photo follows.
        /// </summary>
        private void ShowCommentDialog()
        {
            DialogParameters p = new DialogParameters
            {
                {"Elongation", BoltInView}
            };
            _dialogService.ShowDialog("CaptureAndCommentDialog", p, CaptureAndCommentDialogCallback);
        }

        private void CaptureAndCommentDialogCallback(IDialogResult obj)
        {
            CorrelationValues.Clear();

            // A photo is taken only when the dialog returns a picture parameter that is true.
            // Without the key, the capture finishes straight away.
            if (obj.Parameters.ContainsKey("picture") && obj.Parameters.GetValue<bool>("picture"))
            {
                AddImageHandler();
            }
            else
            {
                _eventAggregator.GetEvent<CaptureDoneEvent>().Publish(_captureResult);
            }
        }
        /// <summary>
        /// ShowImage receives the frames and StopCapture is handed over as the stop handler.
        /// DoingCapture keeps the preview shown until RaiseExitTakePicture or StopCapture clears
        /// it.
        /// </summary>
        public void AddImageHandler()
        {
            _cameraService.SetupVideoAndCapture(ShowImage, StopCapture, (bitmap) => { }, null, false);
            _cameraService.Start();
            DoingCapture = true;
        }

        private void StopCapture()
        {
            Console.Beep();
            // Ended before the first frame arrived: the reading stands without a photo.
            if (VideoFrame == null) { DoingCapture = false; _eventAggregator.GetEvent<CaptureDoneEvent>().Publish(_captureResult); return; }
            // The caption font is required; without Arial installed the method throws before
            // anything is saved.
            if (!SystemFonts.TryGet("Arial", out FontFamily family)) throw new Exception("Couldn't find font Arial");

            var fontSize = 46;
            var font = family.CreateFont(fontSize, FontStyle.Regular);

            var textOptions = new TextOptions(font) { Dpi = 72, KerningMode = KerningMode.Standard };
            // The caption holds the bolt display name, the local time in the full date and short
            // time pattern, and the tag.
            var text = $"{BoltInView.BoltDisplayName} {DateTime.Now:f} {BoltInView.Tag}";
            // The measured size is used to place the caption in the corner of the frame.
            var rect = TextMeasurer.MeasureSize(text, textOptions);

            byte[] data;
            // The WPF frame is encoded to JPEG bytes so ImageSharp can load it; the stream is
            // disposed once the bytes are copied out.
            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(VideoFrame));
            using (var ms = new MemoryStream())
            {
                encoder.Save(ms);
                data = ms.ToArray();
            }

            using var image = Image.Load(data);
            // Draws the caption bottom-right with an 18 pixel margin. For a 1920 x 1080 frame and
            // text measuring 600 x 50, the origin is (1302, 1012).
            image.Mutate(x => x.DrawText(text, font, new Color(Rgba32.ParseHex("#FFFFFFEE")), new SixLabors.ImageSharp.PointF(image.Width - rect.Width - 18, image.Height - rect.Height - 18)));

            // Images go into an ImageForUpload folder under the application's base directory,
            // which is created on first use.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "\\ImageForUpload\\");
            if (!dir.Exists)
            {
                dir.Create();
            }
            // The name joins ~BOLT~, the display name, the tag and the current sortable timestamp
            // with ~. The timestamp's colons are removed, since Windows file names cannot contain
            // them.
            string imageName = dir.FullName + "~BOLT~" + BoltInView.BoltDisplayName + "~" + BoltInView.Tag + "~" + DateTimeOffset.Now.ToString("s").Replace(":", "") + ".jpg";
            image.Save(imageName);
            // Only the path is recorded on the bolt's group. SaveAll below runs only when the
            // bolt's project is found, after its version is raised.
            var projectGroup = _projectsService.GetProjectGroupFromReference(BoltInView.ParentGroupReference);
            projectGroup.DocumentationImages.Add(imageName);
            // Clearing VideoFrame ends the preview, so a later stop with no frame takes the early
            // exit above.
            VideoFrame = null;
            DoingCapture = false;

            var p = _projectsService.GetProjectFromId(BoltInView.ProjectReference);
            if (p != null)
            {
                p.Version++;
                _projectsService.SaveAll();
            }
            _eventAggregator.GetEvent<CaptureDoneEvent>().Publish(_captureResult);
        }

        /// <summary>
        /// Shown when a reference capture reads zero; nothing has been stored at that point.
        /// </summary>
        private void ShowZeroValueDialog()
        {
            _dialogService.ShowDialog("CaptureIsZeroDialog", null, CaptureIsZeroDialogCallback);
        }

        private void CaptureIsZeroDialogCallback(IDialogResult obj)
        {
            if (obj.Result == ButtonResult.OK)
            {
                // OK finishes with a fresh, empty CaptureResult (a pre-measure leaves as Cancel
                // does). Any other answer starts a new measuring thread.
                if (PreMeasureCode != null) RaiseCancelCommand();
                else _eventAggregator.GetEvent<CaptureDoneEvent>().Publish(new CaptureResult());
            }
            else
                StartThread();
        }

        #endregion workerthread

        /// <summary>
        /// The navigation override is async void. In the live branch, the session start is awaited
        /// on a worker task, and exceptions there are logged rather than rethrown.
        /// </summary>
        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // The payload is taken as a CaptureNavigationContainer. A measurement means view-only,
            // otherwise a bolt means a live session, and with neither nothing more is set up.
            var container = navigationContext.Parameters[NavigationParameterNames.Payload] as CaptureNavigationContainer;

            // New on each visit, so clamping flags from an earlier capture do not carry over.
            _captureResult = new CaptureResult();

            // The view model is reused, so a code from an earlier pre-measure must not stay.
            PreMeasureCode = container.PreMeasureCode;

            if (container.Measurement != null)
            {
                // View-only path: all values come from the stored measurement and no session is
                // started.
                ViewOnly = true;
                BoltInView = container.Bolt;
                Length = container.Measurement.Length;
                CurrentDataPoints = WavesToDatapoints(container.Measurement.Graph, container.Measurement.Delay, container.Measurement.Range);
                Calculated = Length - (ReferenceCapture ? 0.0 : _Correction);
                // The plot position is the bolt's first elongation length plus this measurement's
                // value.
                PlotLength = container.Bolt.Elongations.First().Length + Calculated;
                Correlation = container.Measurement.Correlation;
                Temperature = container.Measurement.Temperature;
                Trigger = container.Measurement.Trigger;
                // A stored measurement named Reference counts as the reference capture.
                // SetupReferenceAndClamping, called after this, then hides the reference overlay
                // and clamping force.
                ReferenceCapture = container.Measurement.DisplayName == "Reference";
                ShowCaptureAndComment = false;
                ShowAutoset = false;
                // Single needs exactly one elongation whose Graph is the same array instance; none
                // or several throws.
                CurrentElongation = BoltInView.Elongations.Single(e => e.Graph == container.Measurement.Graph);

                CanNavigateBack = true;
                CanNavigateForward = true;

                SetupReferenceAndClamping();

                // Comparing against the ends of the list disables the matching navigation button,
                // which keeps GetTarget in range.
                if (CurrentElongation == BoltInView.Elongations.First())
                {
                    CanNavigateBack = false;
                }
                if (CurrentElongation == BoltInView.Elongations.Last())
                {
                    CanNavigateForward = false;
                }

                var bci = new BreadCrumbInfo()
                {
                    Bolt = BoltInView,
                    CustomBreadCrumb = CurrentElongation.DisplayName
                };

                _eventAggregator.GetEvent<ShowBreadcrumbEvent>().Publish(bci);
            }
            else if (container.Bolt != null)
            {
                try
                {
                    SetupData(container);

                    SetupReferenceAndClamping();

                    // StartThread runs on a thread-pool task, so connecting to the device does not
                    // hold the UI thread while the handler awaits it.
                    await Task.Run(() => StartThread());
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }
        }

        /// <summary>
        /// Creates a new session for the bolt and the configured unit. The handlers are attached
        /// before Run, so they are in place when the session starts reporting. A failed Run only
        /// sets Max2Message, and the gain is still set.
        /// </summary>
        private void StartThread()
        {
            _max2Thread = new Max2Thread(BoltInView, _max2Serial, _settingsService.Unit);

            _max2Thread.ProgressChanged += UpdateFromMax2;
            _max2Thread.RunWorkerCompleted += Max2ThreadCompleted;
            if (!_max2Thread.Run())
            {
                Max2Message = "Failed to connect to the MAX II Ultrasonic Bolt Monitor";
            }

            // Set after Run, whose read-back of the device's parameters would replace it. A zero
            // gain on the bolt means none was stored yet, so the default from settings is used.
            if (BoltInView.Gain != 0.0)
            {
                _max2Thread.SetGain(BoltInView.Gain);
            }
            else
            {
                _max2Thread.SetGain(_settingsService.DefaultGain);
            }
        }

        /// <summary>
        /// For a follow-up capture, shows the first elongation as the reference waveform, using the
        /// bolt's delay and range, and hides delay and width info; here the force uses only the
        /// bolt's own spring constant. A reference capture has nothing to compare against, so the
        /// overlay and clamping are hidden.
        /// </summary>
        private void SetupReferenceAndClamping()
        {
            if (!ReferenceCapture)
            {
                ReferenceDataPoints = WavesToDatapoints(BoltInView.Elongations.First().Graph, BoltInView.Delay, BoltInView.Range);
                ShowClampingForce = true;
                ShowDelayInfo = false;
                ShowWidthInfo = false;

                if (BoltInView.SpringConstantParsed > 0.0)
                {
                    HasSpringConstant = true;
                    SpringConstantCalculated = Calculated * BoltInView.SpringConstantParsed;
                }
            }
            else
            {
                ReferenceDataPoints = null;
                ShowClampingForce = false;
                HasSpringConstant = false;
            }
        }

        /// <summary>
        /// Live-session setup: takes the bolt, finds its group and project, and sets which options
        /// show. A bolt with no measurements yet makes this a reference capture, with auto-set
        /// offered and commenting hidden.
        /// </summary>
        private void SetupData(CaptureNavigationContainer container)
        {
            ViewOnly = false;
            BoltInView = container.Bolt;
            // The bolt is judged against its own group, whichever list it was measured from.
            ParentGroup = _projectsService.GetProjectGroupFromReference(BoltInView.ParentGroupReference);
            // A pre-measure has no group and no project; a project's list sends its project.
            Project = container.ProjectGroup == null ? container.Project : _projectsService.GetProjectFromId(container.ProjectGroup.ProjectReference);
            BoltName = BoltInView.BoltDisplayName;
            BoltLastMeasurement = BoltInView.LastMeasurementTime;
            ShowCaptureAndComment = !BoltInView.NoMeasurements; //Only allow comments after reference
            ShowDelayInfo = true;
            ShowWidthInfo = true;
            if (PreMeasureCode != null)
            {
                ShowCaptureAndComment = false;
            }
            ReferenceCapture = container.Bolt.NoMeasurements;
            ShowAutoset = container.Bolt.NoMeasurements;

            // A breadcrumb failure is logged and does not stop setup.
            try
            {
                var bci = new BreadCrumbInfo()
                {
                    Project = container.Project,
                    ProjectGroup = container.ProjectGroup
                };
                _eventAggregator.GetEvent<ShowBreadcrumbEvent>().Publish(bci);
            }
            catch (Exception e)
            {
                Logger.Log("Could not set breadcrumb", e);
            }
            _Correction = 0.0;
        }

        /// <summary>
        /// Progress handler. Readings and clamping are updated inside Dispatcher.Invoke. The
        /// parameter sync after it goes through the property setters, which also send the values
        /// back to the session.
        /// </summary>
        private void UpdateFromMax2(object sender, ProgressChangedEventArgs e)
        {
            var thread = sender as Max2Thread;
            // IsValid is set before the dispatcher block and is used inside it for CanCapture.
            IsValid = thread.IsValid();

            Application.Current.Dispatcher.Invoke(() =>
            {
                Length = thread.Length.GetValueOrDefault(0.0);
                Calculated = Length - (ReferenceCapture ? 0.0 : _Correction);

                // The bolt's own spring constant wins. The group's is used only when the bolt's is
                // exactly zero and the group's is positive.
                double c = BoltInView.SpringConstantParsed;
                if (c == 0.0)
                {
                    if (ParentGroup?.SpringConstant > 0f)
                    {
                        c = ParentGroup.SpringConstant;
                    }
                }

                // Force = Calculated * c. For example, Calculated 0.5 and c 200 give 100; with
                // limits 80 and 120 that is Ok, while 120 or more is High and below 80 is Low. The
                // verdict and _captureResult flags change only when both limits are positive. A
                // zero force shows Unknown, but with both limits set the Low test then replaces
                // it. When c is not positive, the previous verdict stays.
                if (c > 0.0)
                {
                    SpringConstantCalculated = Calculated * c;

                    if (SpringConstantCalculated == 0.0)
                    {
                        ClampingOk = false;
                        ClampingText = "Unknown";
                    }

                    if (ParentGroup?.MaxPretensionForce > 0f && ParentGroup.MinPretensionForce > 0f)
                    {
                        if (SpringConstantCalculated >= ParentGroup.MaxPretensionForce)
                        {
                            ClampingOk = false;
                            ClampingText = "High";
                            _captureResult.CaptureAboveMax = true;
                            _captureResult.CaptureBelowMinimum = false;
                        }
                        if (SpringConstantCalculated < ParentGroup.MaxPretensionForce && SpringConstantCalculated >= ParentGroup.MinPretensionForce)
                        {
                            ClampingOk = true;
                            ClampingText = "Ok";
                            _captureResult.CaptureAboveMax = false;
                            _captureResult.CaptureBelowMinimum = false;
                        }
                        if (SpringConstantCalculated < ParentGroup.MinPretensionForce)
                        {
                            ClampingOk = false;
                            ClampingText = "Low";
                            _captureResult.CaptureAboveMax = false;
                            _captureResult.CaptureBelowMinimum = true;
                        }
                    }
                }

                Correlation = Math.Abs(thread.Correlation.GetValueOrDefault(0.0));
                Temperature = thread.Temperature.GetValueOrDefault(0.0);
                // Capturing needs a valid signal and, unless quality is ignored, a correlation
                // strictly above the configured threshold. A value equal to the threshold is not
                // enough.
                CanCapture = IsValid && (_settingsService.IgnoreQuality || Correlation > _settingsService.CaptureThreshold);
            });

            // Only values that differ are written, so the setters call back into the session only
            // when the device reports a change.
            if (_gate != thread.Gate)
            {
                Gate = thread.Gate;
            }
            if (_threshold != thread.Threshold)
            {
                Threshold = thread.Threshold;
            }
            if (_polarity != thread.Polarity)
            {
                Polarity = thread.Polarity;
            }
            if (_gain != thread.Gain)
            {
                Gain = thread.Gain;
            }
            if (_delay != thread.Delay)
            {
                Delay = thread.Delay;
            }
            if (_range != thread.Range)
            {
                Range = thread.Range;
            }

            if (thread.Graph != null)
            {
                // Uses Delay and Range as just synced, so the x-axis matches the session's current
                // settings.
                CurrentDataPoints = WavesToDatapoints(thread.Graph, Delay, Range);
            }

            // Trigger keeps its last value when the session reports no overlay.
            if (thread.Overlay.HasValue)
            {
                Trigger = thread.Overlay.Value;
            }

            PlotLength = Offset + Length;

            // The session's message replaces whatever was shown before, such as an earlier error.
            Max2Message = thread.Message;
        }

        /// <summary>
        /// Spreads the samples evenly from delay to delay + range, with a step of range / (count -
        /// 1). For example, 5 samples with delay 10 and range 8 give step 2 and x values 10, 12,
        /// 14, 16 and 18, each byte being the y value. Null or empty input returns null. A single
        /// sample gives one point at delay, since the step is added only after each point.
        /// </summary>
        public static DataPoint[] WavesToDatapoints(byte[] waves, double delay, double range)
        {
            if (waves == null || waves.Length == 0)
            {
                return null;
            }
            else
            {
                var x = delay;
                double dx = range / (waves.Length - 1);
                var points = new DataPoint[waves.Length];
                for (int i = 0; i < waves.Length; i++)
                {
                    points[i] = new DataPoint(x, waves[i]);
                    x = x + dx;
                }
                return points;
            }
        }
    }
}
