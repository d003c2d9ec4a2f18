/*
 * Reads one RFID tag on a BackgroundWorker and reports the outcome through Prism events. DoWork
 * polls the pen until a tag arrives, the scan is cancelled, or the configured timeout passes. It
 * encodes the outcome in e.Result: a tag, "" for timeout, "-1" for failure, or nothing on cancel.
 * OnWorkCompleted turns that value into a TagReceivedEvent, a CouldNotConnectRFIDEvent, or no
 * event.
 */
using System;
using System.ComponentModel;
using System.Threading;
using ElneRa.Core.Events;
using ElneRa.Core.Hardware;
using Prism.Events;

namespace ElneRa.Core.Services
{
    public class ScanTagService : IScanTagService
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ISettingsService _settingsService;
        private BackgroundWorker _worker;
        private string _lastId { get; } = null;

        public ScanTagService(IEventAggregator eventAggregator, ISettingsService settingsService)
        {
            _eventAggregator = eventAggregator;
            _settingsService = settingsService;
            // Cancellation support must be enabled, or CancelAsync throws
            // InvalidOperationException.
            _worker = new BackgroundWorker
            {
                WorkerSupportsCancellation = true
            };
            _worker.DoWork += DoWork;
            _worker.RunWorkerCompleted += OnWorkCompleted;
        }

        public void StartScan()
        {
            // RunWorkerAsync throws while a run is active, so a repeated start during a scan is
            // ignored instead.
            if (_worker.IsBusy) return;
            _worker.RunWorkerAsync();
        }

        public void CancelScan()
        {
            // This only raises CancellationPending. The polling loop notices it on its next pass,
            // after the current ReadTag call returns.
            _worker.CancelAsync();
        }

        private void OnWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //no ref, just exit
            if (string.IsNullOrEmpty(e.Result as string)) return;

            // A null result (cancel) and "" (timeout) have already returned above, so only "-1" or
            // a real tag reach this point.
            if (e.Result as string == "-1")
            {
                _eventAggregator.GetEvent<CouldNotConnectRFIDEvent>().Publish(new Exception("Could not read from RFID pen"));
            }
            else
            {
                var result = e.Result as string;
                _eventAggregator.GetEvent<TagReceivedEvent>().Publish(result);
            }
        }

        /// <summary>
        /// The deadline is fixed once at start from the settings. With a 10-second timeout and 50
        /// ms pauses, this gives roughly 200 polls plus read time.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                //cancel after timeout
                var cancelTime = DateTime.Now.AddSeconds(_settingsService.ScanTimeoutInSeconds);

                //wait for tag max x seconds
                string tag = null;

                if (e.Cancel) return;

                using (var rfidPen = new RdPenMini())
                {

                    rfidPen.Connect();
                    while (tag == null)
                    {
                        //read the tag
                        tag = rfidPen.ReadTag();
                        if (tag != null)
                        {
                            if (tag == _lastId)
                            {
                                tag = null;
                            }
                        }

                        //check cancel requested
                        if (_worker.CancellationPending)
                        {
                            // Leaving without setting e.Result makes OnWorkCompleted see null and
                            // publish nothing.
                            rfidPen.Disconnect();
                            return;
                        }

                        //check if we timed out
                        if (DateTime.Now > cancelTime)
                        {
                            //return an empty "" string
                            tag = string.Empty;
                            // An empty string signals timeout, which the completion handler
                            // deliberately skips.
                            e.Result = tag;

                            //close the port
                            rfidPen.Disconnect();
                            return;
                        }

                        //pause for a bit
                        Thread.Sleep(50);
                    }

                    e.Result = tag;

                    //close the port
                    rfidPen.Disconnect();
                }

            }
            catch (Exception ex)
            {
                // Any exception, including a failed Connect, is reported as "-1", which the
                // completion handler turns into CouldNotConnectRFIDEvent.
                Logger.Log("Failed to connect to the RFID scanner : " + ex.Message);
                e.Result = "-1";
            }
        }
    }
}
