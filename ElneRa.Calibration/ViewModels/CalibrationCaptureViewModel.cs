/*
 * Runs the capture step of a calibration: it drives a Max2Thread background worker, shows its live
 * readings and publishes the final measurement. OnNavigatedTo reads the navigation container and
 * picks reference or non-reference mode in SetupData. It then starts the worker on a pool thread.
 * While the worker runs, its progress reports reach UpdateFromMax2, which updates length,
 * correlation, Verify/Adjust and the plot on the UI dispatcher. When it finishes,
 * Max2ThreadCompleted applies _Correction, may show the zero-value or comment dialog, and
 * publishes MeasuringResultEvent. _max2Thread, _CommentAfterCapture and _aborting are shared
 * between the commands, the event handlers and these callbacks.
 */
using ElneRa.Calibration.Navigation;
using ElneRa.Core;
using ElneRa.Core.Events;
using ElneRa.Core.Helpers;
using ElneRa.Core.Hardware.Max2;
using ElneRa.Core.Models;
using ElneRa.Core.Models.MachineSettings;
using ElneRa.Core.Services;
using ElneRa.Core.Services.Audit;
using LiveCharts;
using Microsoft.Extensions.Logging;
using OxyPlot;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace ElneRa.Calibration.ViewModels
{
    public class CalibrationCaptureViewModel : ViewModelBase
    {
        /// <summary>
        /// Fixed brushes that the Correlation setter picks from for BarColor.
        /// </summary>
        private readonly Brush Green = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5cb700"));
        private readonly Brush Yellow = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#edc600"));
        private readonly Brush Red = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#B70000"));


        private readonly IDialogService _dialogService;
        private readonly IMax2Serial _max2Serial;
        private readonly ISettingsService _settingsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IAuditInfoService _auditInfoService;
        private readonly ILogger<CalibrationCaptureViewModel> _logger;



        /// <summary>
        /// The worker that is running, or null when there is none; every command reaches it through
        /// ?. and does nothing without it. StartThread sets it; DoCancel and a successful
        /// completion clear it.
        /// </summary>
        private Max2Thread _max2Thread;
        /// <summary>
        /// An empty result created on each navigation; it is what the comment dialog's callback
        /// publishes.
        /// </summary>
        private CaptureResult _captureResult;

        private DataPoint[] _currentDataPoints;
        private DataPoint[] _ReferenceDataPoints;
        private Point? _trigger;
        private string _Title;
        private string _Subtitle;
        private string _Max2Message;
        private string _ClampingText;
        private bool _showGainInfo;
        private bool _ShowDelayInfo;
        private bool _IsValid;
        private bool _verify;
        private bool _showWidthInfo;
        private bool _adjust;
        private bool _CommentAfterCapture;
        private bool _hasSpringConstant;
        private bool _showClampingForce;
        private bool _ClampingOk;
        private bool _ReferenceCapture;
        private bool _ShowCaptureAndComment;
        private ChartValues<double> _CorrelationValues;
        private double _calculated;
        private double _springConstantCalculated;
        private double _correlation;
        private double _temperature;
        private double _Gain;
        private double _range;
        private double _Delay;
        private double _PlotLength;
        /// <summary>
        /// Added to the worker's length for a reference capture and subtracted otherwise; SetupData
        /// resets it to zero.
        /// </summary>
        private double _Correction;
        private double _length;
        private Brush _barColor;

        /// <summary>
        /// Each read of these getters builds a new command object.
        /// </summary>
        public Prism.Commands.DelegateCommand ShowDelayInfoCommand => new Prism.Commands.DelegateCommand(RaiseShowDelayInfoCommand);
        public Prism.Commands.DelegateCommand ShowWidthInfoCommand => new Prism.Commands.DelegateCommand(RaiseShowWidthInfoCommand);
        public Prism.Commands.DelegateCommand ShowGainInfoCommand => new Prism.Commands.DelegateCommand(RaiseShowGainInfoCommand);
        public Prism.Commands.DelegateCommand AutoSetCommand => new Prism.Commands.DelegateCommand(RaiseAutoSetCommand);
        public Prism.Commands.DelegateCommand CaptureCommand => new Prism.Commands.DelegateCommand(RaiseCaptureCommand);
        public Prism.Commands.DelegateCommand CaptureAndCommentCommand => new Prism.Commands.DelegateCommand(RaiseCaptureAndCommentCommand);
        public Prism.Commands.DelegateCommand CancelCommand => new Prism.Commands.DelegateCommand(RaiseCancelCommand);
        public DelegateCommand DelayUpCommand => new DelegateCommand(RaiseDelayUpCommand);
        public DelegateCommand DelayDownCommand => new DelegateCommand(RaiseDelayDownCommand);
        public DelegateCommand RangeUpCommand => new DelegateCommand(RaiseRangeUpCommand);
        public DelegateCommand RangeDownCommand => new DelegateCommand(RaiseRangeDownCommand);
        public DelegateCommand GainUpCommand => new DelegateCommand(RaiseGainUpCommand);
        public DelegateCommand GainDownCommand => new DelegateCommand(RaiseGainDownCommand);

        /// <summary>
        /// The new delay goes straight to the worker in steps of 0.2; the Delay property follows
        /// once UpdateFromMax2 sees the worker report a different value.
        /// </summary>
        private void RaiseDelayUpCommand()
        {
            _max2Thread?.SetDelay(Delay + 0.2);
        }
        private void RaiseDelayDownCommand()
        {
            _max2Thread?.SetDelay(Delay - 0.2);
        }
        /// <summary>
        /// Range steps by 7.671 and takes the same path as delay: worker first, property on the
        /// next progress report.
        /// </summary>
        private void RaiseRangeUpCommand()
        {
            _max2Thread?.SetRange(Range + 7.671);
        }

        private void RaiseRangeDownCommand()
        {
            _max2Thread?.SetRange(Range - 7.671);
        }
        /// <summary>
        /// The Gain setter already forwards the new value to the worker, and SetGain is then called
        /// once more with the same value.
        /// </summary>
        private void RaiseGainUpCommand()
        {
            Gain++;
            _max2Thread?.SetGain(Gain);
        }

        private void RaiseGainDownCommand()
        {
            Gain--;
            _max2Thread?.SetGain(Gain);
        }

        /// <summary>
        /// These three commands only flip the visibility of the info panels.
        /// </summary>
        private void RaiseShowGainInfoCommand()
        {
            ShowGainInfo = !ShowGainInfo;
        }

        private void RaiseShowWidthInfoCommand()
        {
            ShowWidthInfo = !ShowWidthInfo;
        }

        private void RaiseShowDelayInfoCommand()
        {
            ShowDelayInfo = !ShowDelayInfo;
        }
        private void RaiseCaptureAndCommentCommand()
        {
            // Read in Max2ThreadCompleted to decide whether the comment dialog runs before the
            // result is published. Does nothing while no thread is running.
            _CommentAfterCapture = true;
            _max2Thread?.Capture();
            CorrelationValues.Clear();
        }

        private void ShowCommentDialog()
        {
            // The dialog gets an empty parameter set.
            DialogParameters p = new DialogParameters();

            _dialogService.ShowDialog("CaptureAndCommentDialog", p, CaptureAndCommentDialogCallback);
        }
        /// <summary>
        /// Shown from Max2ThreadCompleted when a reference capture gives a length of exactly zero.
        /// </summary>
        private void ShowZeroValueDialog()
        {
            _dialogService.ShowDialog("CaptureIsZeroDialog", null, CaptureIsZeroDialogCallback);
        }

        /// <summary>
        /// OK accepts the zero reading by publishing an empty CaptureResult. Any other answer
        /// starts a new worker with a null gain, so the current Gain is kept unless it is 0, in
        /// which case the default gain is used.
        /// </summary>
        private void CaptureIsZeroDialogCallback(IDialogResult obj)
        {
            if (obj.Result == ButtonResult.OK)
                _eventAggregator.GetEvent<CaptureDoneEvent>().Publish(new CaptureResult());
            else
                StartThread(null);
        }

        private void CaptureAndCommentDialogCallback(IDialogResult obj)
        {
            // The dialog's answer is not read: the result made on navigation is published, so
            // closing it without OK still completes the capture.
            CorrelationValues.Clear();
            _eventAggregator.GetEvent<CaptureDoneEvent>().Publish(_captureResult);
        }
        /// <summary>
        /// Plain capture: clearing _CommentAfterCapture means completion publishes the result
        /// without the comment dialog.
        /// </summary>
        private void RaiseCaptureCommand()
        {
            _CommentAfterCapture = false;
            _max2Thread?.Capture();
            CorrelationValues.Clear();
        }

        private void RaiseAutoSetCommand()
        {
            if (ReferenceCapture && _max2Thread != null)
            {
                // Auto-set is only honoured for a reference capture with a running thread.
                _max2Thread.AutoSet = true;
            }
        }

        private void RaiseCancelCommand()
        {
            // DoCancel drops the reference right after this, but the completion handler still gets
            // the thread through its sender. With no thread running, only the pop-up is closed.
            _max2Thread?.CancelAsync();

            DoCancel();
        }

        /// <summary>
        /// Closes the pop-up with false and hands the clamp back through ClampActive;
        /// HandleAbortEvent closes it with true and does not publish this event.
        /// </summary>
        private void DoCancel()
        {
            _max2Thread = null;
            Max2Message = null;

            CorrelationValues.Clear();

            ApplicationCommands.CloseMainViewPopUpCommand.Execute(false);
            _eventAggregator.GetEvent<ActiveSensorEvent>().Publish(ActiveSensorEventType.ClampActive);
        }

        /// <summary>
        /// UpdateFromMax2 treats a live length within ±Tolerance as verified. The value comes from
        /// settings in the constructor.
        /// </summary>
        public double Tolerance { get; set; }

        public DataPoint[] CurrentDataPoints
        {
            get => _currentDataPoints;
            set => SetProperty(ref _currentDataPoints, value);
        }
        public DataPoint[] ReferenceDataPoints
        {
            get => _ReferenceDataPoints;
            set => SetProperty(ref _ReferenceDataPoints, value);

        }
        public string Title
        {
            get => _Title;
            set => SetProperty(ref _Title, value);
        }
        public string Subtitle
        {
            get => _Subtitle;
            set => SetProperty(ref _Subtitle, value);
        }

        public bool ShowGainInfo
        {
            get => _showGainInfo;
            set => SetProperty(ref _showGainInfo, value);
        }

        public bool ShowWidthInfo
        {
            get => _showWidthInfo;
            set => SetProperty(ref _showWidthInfo, value);
        }

        public bool ShowDelayInfo
        {
            get => _ShowDelayInfo;
            set => SetProperty(ref _ShowDelayInfo, value);
        }

        public string Max2Message
        {
            get => _Max2Message;
            set => SetProperty(ref _Max2Message, value);
        }

        public bool IsValid
        {
            get => _IsValid;
            set => SetProperty(ref _IsValid, value);
        }

        public bool Verify
        {
            get => _verify;
            set => SetProperty(ref _verify, value);
        }
        public bool Adjust
        {
            get => _adjust;
            set => SetProperty(ref _adjust, value);
        }
        /// <summary>
        /// After any Correlation set, this collection holds at most one value, the latest
        /// correlation.
        /// </summary>
        public ChartValues<double> CorrelationValues
        {
            get => _CorrelationValues;
            set
            {
                SetProperty(ref _CorrelationValues, value);
            }
        }
        public double Length
        {
            get => _length;
            set => SetProperty(ref _length, value);
        }
        public double Calculated
        {
            get => _calculated;
            set => SetProperty(ref _calculated, value);
        }
        public double SpringConstantCalculated
        {
            get => _springConstantCalculated;
            set => SetProperty(ref _springConstantCalculated, value);
        }
        public bool HasSpringConstant
        {
            get => _hasSpringConstant;
            set => SetProperty(ref _hasSpringConstant, value);
        }

        public bool ShowClampingForce
        {
            get => _showClampingForce;
            set => SetProperty(ref _showClampingForce, value);
        }

        public bool ClampingOk
        {
            get => _ClampingOk;
            set => SetProperty(ref _ClampingOk, value);
        }
        public string ClampingText
        {
            get => _ClampingText;
            set => SetProperty(ref _ClampingText, value);
        }

        /// <summary>
        /// Each set replaces the single chart value and recolours the bar: 85 gives green, 70 gives
        /// yellow and 59.9 gives red.
        /// </summary>
        public double Correlation
        {
            get => _correlation;
            set
            {
                SetProperty(ref _correlation, value);
                CorrelationValues.Clear();
                CorrelationValues.Add(value);

                if (_correlation >= 80)
                    BarColor = Green;

                if (_correlation < 80 && _correlation >= 60)
                    BarColor = Yellow;

                if (_correlation < 60)
                    BarColor = Red;
            }
        }
        public double Temperature
        {
            get => _temperature;
            set => SetProperty(ref _temperature, value);
        }
        /// <summary>
        /// The value goes to the worker before it is stored, so the worker receives it even when
        /// SetProperty sees no change.
        /// </summary>
        public double Gain
        {
            get => _Gain;
            set
            {
                _max2Thread?.SetGain(value);

                SetProperty(ref _Gain, value);
            }
        }
        /// <summary>
        /// Unlike Gain, Range stores the value first and then forwards it to the worker.
        /// </summary>
        public double Range
        {
            get => _range;
            set
            {
                SetProperty(ref _range, value);
                _max2Thread?.SetRange(value);
            }
        }

        /// <summary>
        /// Zero is ignored: it is neither stored nor sent to the worker. So if the worker reports a
        /// delay of 0, UpdateFromMax2 keeps the old value and tries again on each report.
        /// </summary>
        public double Delay
        {
            get => _Delay;
            set
            {

                if (value == 0)
                    return;


                SetProperty(ref _Delay, value);
                _max2Thread?.SetDelay(value);
            }
        }

        public double PlotLength
        {
            get => _PlotLength;
            set => SetProperty(ref _PlotLength, value);
        }

        public Point? Trigger
        {
            get => _trigger;
            set => SetProperty(ref _trigger, value);
        }

        public bool ShowCaptureAndComment
        {
            get => _ShowCaptureAndComment;
            set => SetProperty(ref _ShowCaptureAndComment, value);
        }

        public bool ReferenceCapture
        {
            get => _ReferenceCapture;
            set => SetProperty(ref _ReferenceCapture, value);
        }
        /// <summary>
        /// Only the selected branch is evaluated, so a null ReferenceMeasurement during a reference
        /// capture is never dereferenced.
        /// </summary>
        private double Offset => ReferenceCapture ? 0 : ReferenceMeasurement.Length;

        public Brush BarColor
        {
            get => _barColor;
            set => SetProperty(ref _barColor, value);
        }

        /// <summary>
        /// Null during a reference capture; otherwise it holds the measurement the capture is
        /// compared against, taken from the navigation container.
        /// </summary>
        public MeasuringResult ReferenceMeasurement { get; set; }

        public CalibrationCaptureViewModel(
            IApplicationCommands applicationCommands,
            IDialogService dialogService,
            IMax2Serial max2Serial,
             ISettingsService settingsService,
            IEventAggregator eventAggregator, 
            IAuditInfoService auditInfoService,
        ILogger<CalibrationCaptureViewModel> logger)
            : base(applicationCommands)
        {
            _barColor = Red;
            _dialogService = dialogService;
            _max2Serial = max2Serial;
            _settingsService = settingsService;
            _eventAggregator = eventAggregator;
            _auditInfoService = auditInfoService;
            _logger = logger;

            // This must come before Correlation is set, because that setter clears and adds to the
            // collection. The start value 55 gives a red bar.
            CorrelationValues = new ChartValues<double>();
            Correlation = 55;

            // These subscriptions are made once, for the whole life of the view model.
            _eventAggregator.GetEvent<AdjustCalzeroEvent>().Subscribe(HandleCalZeroEvent);
            _eventAggregator.GetEvent<AbortCalibrationEvent>().Subscribe(HandleAbortEvent);


            Tolerance = _settingsService.CalibrationTolerance;
        }

        /// <summary>
        /// Abort prunes the zero and result events, marks _aborting so a pending HandleCalZeroEvent
        /// skips its capture, and asks any running worker to cancel.
        /// </summary>
        private void HandleAbortEvent()
        {
            _eventAggregator.GetEvent<AdjustCalzeroEvent>().Prune();
            _eventAggregator.GetEvent<MeasuringResultEvent>().Prune();

            _aborting = true;

            if(_max2Thread != null)
            _max2Thread.CancelAsync();


            ApplicationCommands.CloseMainViewPopUpCommand.Execute(true);
        }

        /// <summary>
        /// Item1 is the zero sent to the device and Item2 the gain for the new worker. The calling
        /// thread blocks 500 ms after zeroing and 2000 ms after starting the worker. Capture is
        /// issued only if a worker exists and no abort arrived during the waits.
        /// </summary>
        private void HandleCalZeroEvent(Tuple<double, double> data)
        {
            var zeroValue = _max2Serial.SetZero(data.Item1);
            Thread.Sleep(500);

            _eventAggregator.GetEvent<NewZeroEvent>().Publish(zeroValue);


            Gain = data.Item2;

            StartThread(Gain);

            Thread.Sleep(2000);

            if (_max2Thread != null && !_aborting)
            {
                _max2Thread.Capture();
            }
        }


        private bool _aborting = false;
        
        /// <summary>
        /// Builds the worker from the reference graph, which is null in reference mode, along with
        /// PlotLength, material type, serial link and unit. A failed Run leaves the worker assigned
        /// and only sets the message. Any exception is logged and rethrown to the caller.
        /// </summary>
        private void StartThread(double? gain)
        {
            try
            {
                _max2Thread = new Max2Thread(ReferenceMeasurement?.ReferenceGraph, PlotLength, ProductSettings.MaterialType, _max2Serial, _settingsService.Unit, 0);
                _eventAggregator.GetEvent<ActiveSensorEvent>().Publish(ActiveSensorEventType.CalmpNoActive);
                // The handlers are attached before Run, so the first progress report and the
                // completion are not missed.
                _max2Thread.ProgressChanged += UpdateFromMax2;
                _max2Thread.RunWorkerCompleted += Max2ThreadCompleted;

                if (!_max2Thread.Run(true))
                {
                    Max2Message = "Failed to connect to Ultrasonic Device";
                }



                // An explicit gain wins. With null, the current Gain is kept unless it is 0, in
                // which case the settings default is used.
                if (gain != null)
                    Gain = gain.Value;
                else
                {
                    if (Gain == 0)
                    {
                        Gain = _settingsService.DefaultGain;
                    }
                }
            }
            catch (Exception ex)
            {

                _logger.LogError(ex, "When doing StartThread an error occured");
                throw;
            }
        }

        /// <summary>
        /// The container's approximate length; it is also the starting PlotLength.
        /// </summary>
        private double ApxLength;

        /// <summary>
        /// A null Measurement means a reference capture: there is no reference plot, no clamping
        /// force and no capture-and-comment option. Otherwise the reference plot uses the
        /// measurement's own delay and range, and its gain is copied.
        /// </summary>
        private void SetupData(CalibrationMeasuringNavigationContainer container)
        {
            _aborting = false;
            ShowCaptureAndComment = container.Measurement != null;

            ReferenceCapture = container.Measurement == null;
            
            if (!ReferenceCapture)
            {
                ReferenceDataPoints = WavesToDatapoints(container.Measurement.Graph, container.Measurement.Delay, container.Measurement.Range);
                Gain = container.Measurement.Gain;

                ShowClampingForce = true;
            }
            else
            {
                ReferenceDataPoints = null;
                ShowClampingForce = false;
            }

            HasSpringConstant = false;
            _Correction = 0;
        }


        /// <summary>
        /// Runs when the worker ends. On error, the message is shown and _max2Thread is kept. A
        /// false result does nothing. A true result sets the corrected length; a zero-length
        /// reference capture returns early to the zero dialog.
        /// </summary>
        private void Max2ThreadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                var thread = sender as Max2Thread;
                if (thread == null)
                {
                    throw new ArgumentException($"in Max2ThreadCompleted the tread is null");
                }


                if (e.Error != null)
                {
                    Max2Message = e.Error.Message;
                    return;
                }

                if ((bool)e.Result)
                {
                    if (ReferenceCapture)
                    {
                        // For example, a worker length of 0.30 with a correction of 0.02 gives
                        // 0.32 here and 0.28 in the non-reference branch.
                        Length = thread.Length.GetValueOrDefault() + _Correction;

                    }
                    else
                    {
                        Length = thread.Length.GetValueOrDefault() - _Correction;
                    }

                    if (ReferenceCapture && Length == 0)
                    {
                        Application.Current.Dispatcher.Invoke(ShowZeroValueDialog);
                        return;

                    }

                    Correlation = Math.Abs(thread.Correlation.GetValueOrDefault());

                    Temperature = thread.Temperature.GetValueOrDefault();

                    // The worker is dropped before publishing, so later commands do nothing until
                    // a new worker is started.
                    _max2Thread = null;

                    if (_CommentAfterCapture)
                    {
                        // Invoke waits for ShowCommentDialog to return before the measurement
                        // below is published.
                        Application.Current.Dispatcher.Invoke(ShowCommentDialog);

                    }
                    _eventAggregator.GetEvent<MeasuringResultEvent>().Publish(new MeasuringResult(
                                       Length,
                                       thread.Graph,
                                       thread.Reference,
                                       Correlation,
                                       Gain,
                                       thread.Delay,
                                       thread.Range,
                                       Temperature,
                                       thread.Overlay.Value,
                                  _auditInfoService.AuditString));


                }
            }
            catch (Exception ex)
            {
                // Any failure in this handler is shown to the user as its message together with
                // the stack trace.
                _logger.LogError("In the maxII thread we got an error ", ex);

                Max2Message = $"{ex.Message} {Environment.NewLine} {ex.StackTrace}";
            }
        }
        /// <summary>
        /// IsValid is read on the worker's reporting thread, and everything after it runs on the UI
        /// dispatcher. Nothing beyond IsValid happens when there is no Application.
        /// </summary>
        private void UpdateFromMax2(object sender, ProgressChangedEventArgs e)
        {
            var thread = sender as Max2Thread;

            IsValid = thread.IsValid();
            if (Application.Current == null)
                return;

            Application.Current.Dispatcher.Invoke(() =>
           {
               Length = thread.Length.GetValueOrDefault();

               Calculated = Length - (ReferenceCapture ? 0 : _Correction);

               Correlation = Math.Abs(thread.Correlation.GetValueOrDefault());

               Temperature = thread.Temperature.GetValueOrDefault();

               // With a Tolerance of 0.05, a length of -0.03 sets Verify and 0.08 sets Adjust. An
               // invalid reading clears both.
               if (Math.Abs(Length) <= Tolerance)
               {
                   Verify = true;
                   Adjust = false;
               }
               else
               {
                   Verify = false;
                   Adjust = true;
               }

               if (!IsValid)
               {
                   Verify = false;
                   Adjust = false;
               }


               if (thread.Graph != null)
               {
                   // The plot uses the view model's Delay and Range, which the lines below bring
                   // in line with the worker.
                   CurrentDataPoints = WavesToDatapoints(thread.Graph, Delay, Range);
               }
               // Gain, delay and range are synced only when they differ, because their setters
               // send the value back to the worker.
               if (_Gain != thread.Gain)
               {
                   Gain = thread.Gain;
               }




               if (_Delay != thread.Delay)
               {
                   Delay = thread.Delay;
               }

               if (_range != thread.Range)
               {
                   Range = thread.Range;
               }
               if (thread.Overlay != null)
               {
                   Trigger = thread.Overlay.Value;
               }
               // Offset is 0 for a reference capture. Otherwise, a reference length of 12.0 plus a
               // live length of 0.1 gives 12.1.
               PlotLength = Offset + Length;

               Max2Message = thread.Message;
           });

        }

        /// <summary>
        /// Sample i is placed at x = delay + i·range/(n−1), with the byte value as y; delay 2,
        /// range 8 and five samples give x = 2, 4, 6, 8, 10. Null or empty input gives null, and a
        /// single sample gives one point at x = delay.
        /// </summary>
        public static DataPoint[] WavesToDatapoints(byte[] waves, double delay, double range)
        {
            if (waves == null || waves.Length == 0)
                return null;

            var x = delay;

            var XIncrement = range / (waves.Length - 1);

            var tmp = new DataPoint[waves.Length];

            for (int y = 0; y < waves.Length; y++)
            {
                tmp[y] = new DataPoint(x, waves[y]);
                x += XIncrement;
            }

            return tmp;
        }

        /// <summary>
        /// async void, so every failure, including one rethrown by StartThread on the pool thread,
        /// ends in the catch and is logged. ReferenceMeasurement is set before SetupData and
        /// StartThread, which both read it.
        /// </summary>
        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                base.OnNavigatedTo(navigationContext);

                CalibrationMeasuringNavigationContainer container =
                    navigationContext.Parameters[NavigationParameterNames.Payload] as CalibrationMeasuringNavigationContainer;

                Max2Message = string.Empty;
                Title = container.Title;
                Subtitle = container.Subtitle;

                _captureResult = new CaptureResult();

                ReferenceMeasurement = container.Measurement;
                ApxLength = container.ApxLength;
                PlotLength = ApxLength;

                _logger.LogInformation("Setting up data");
                SetupData(container);
                _logger.LogInformation("Starting thread");

                // The worker starts on a pool thread; its callbacks reach the UI through the
                // dispatcher.
                await Task.Run(() => StartThread(null));
            }
            catch (Exception e)
            {
                _logger.LogError(e, nameof(OnNavigatedTo));
            }
        }
    }
}
