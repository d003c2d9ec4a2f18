/*
 * Runs a live measurement session with a MAX2 on a BackgroundWorker. Run connects, configures the
 * unit either for a new bolt or from a stored reference block, reads back the current parameters
 * and starts ReaderThread. Each cycle of about 100 ms sends any parameters that changed, reads the
 * graph, length, correlation, overlay and temperature, and reports progress. The Set methods store
 * a value and raise a one-shot flag that the loop consumes. Capture ends the loop with a final
 * sample, while cancelling ends it without one, and the port is closed either way.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using ElneRa.Core.Extensions;
using ElneRa.Core.Models;

namespace ElneRa.Core.Hardware.Max2
{
    public class Max2Thread : BackgroundWorker
    {
        private readonly IMax2Serial _max2Serial;
        private readonly Max2Unit _unit;

        /// <summary>
        /// Set by Capture and tested by the loop condition; Run clears it before starting.
        /// </summary>
        private bool _capturePending;

        private bool _updateGate;
        private bool _updateThreshold;

        private bool _updatePolarity;
        private bool _updateGain;
        private bool _updateDelay;
        private bool _updateRange;
        private bool _autoSet;

        /// <summary>
        /// Written by the worker on each cycle, and null after a failed read.
        /// </summary>
        public double? Length { get; private set; }
        public double? Correlation { get; private set; }
        public double? Temperature { get; private set; }

        public double Gate { get; private set; }
        public double Threshold { get; private set; }
        public string Polarity { get; private set; }
        public double PolarityValue { get; private set; }
        public double Gain { get; private set; }
        public double Delay { get; private set; }
        public double Range { get; private set; }

        public byte[] Graph { get; private set; }
        /// <summary>
        /// Null means a new bolt: length is measured absolutely, and the gate, delay, range and
        /// auto set flags can be raised. When set, length comes from DELTA and those flags stay
        /// off. CaptureData fills it after a successful capture of a new bolt.
        /// </summary>
        public byte[] Reference { get; set; }

        public string Message { get; private set; }

        public Point? Overlay { get; private set; }

        private double ApproxLength { get; }
        /// <summary>
        /// Holds the velocity derived from the bolt's material, which Run sends with VELOCITY.
        /// </summary>
        private double Material { get; }
        
        /// <summary>
        /// Each Update getter reads and clears its flag, so a raised flag triggers exactly one
        /// command. The setter's &amp; stores true only while Reference is null.
        /// </summary>
        private bool UpdateGate
        {
            get { if (_updateGate) { _updateGate = false; return true; } else { return false; } }
            set => _updateGate = Reference == null & value;
        }

        /// <summary>
        /// Unlike gate, delay and range, changes to threshold, polarity and gain are sent even when
        /// a Reference is set.
        /// </summary>
        private bool UpdateThreshold
        {
            get { if (_updateThreshold) { _updateThreshold = false; return true; } else { return false; } }
            set => _updateThreshold = value;
        }

        private bool UpdatePolarity
        {
            get { if (_updatePolarity) { _updatePolarity = false; return true; } else { return false; } }
            set => _updatePolarity = value;
        }

        private bool UpdateGain
        {
            get { if (_updateGain) { _updateGain = false; return true; } else { return false; } }
            set => _updateGain = value;
        }

        private bool UpdateDelay
        {
            get { if (_updateDelay) { _updateDelay = false; return true; } else { return false; } }
            set => _updateDelay = Reference == null & value;
        }

        private bool UpdateRange
        {
            get { if (_updateRange) { _updateRange = false; return true; } else { return false; } }
            set => _updateRange = Reference == null & value;
        }

        /// <summary>
        /// The public getter also clears the flag, so reading it from outside cancels a pending
        /// auto set.
        /// </summary>
        public bool AutoSet
        {
            get { if (_autoSet) { _autoSet = false; return true; } else { return false; } }
            set => _autoSet = Reference == null & value;
        }

        public Max2Thread(Bolt bolt, IMax2Serial max2Serial, Max2Unit unit)
        {
            _max2Serial = max2Serial;
            _unit = unit;
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;

            // The reference graph, approximate length and material velocity are taken from the
            // bolt once, at construction.
            Reference = bolt.ReferenceGraph;

            ApproxLength = bolt.ApxLength;
            Material = bolt.Material.ToVelocity();
        }

        public bool IsValid()
        {
            return Length != null && Graph != null;
        }

        /// <summary>
        /// The value passes through Range with the gate bounds. A change smaller than 0.01 is then
        /// ignored, so no command is queued.
        /// </summary>
        public void SetGate(double gate)
        {
            gate = gate.Range(Ranges.GateMin, Ranges.GateMax);
            if (Math.Abs(Gate - gate) < 0.01) { return; }

            Gate = gate;
            UpdateGate = true;
        }

        public void SetThreshold(double threshold)
        {
            threshold = threshold.Range(Ranges.ThresholdMin, Ranges.ThresholdMax);
            if (Math.Abs(Threshold - threshold) < 0.01) { return; }

            Threshold = threshold;
            UpdateThreshold = true;
        }

        /// <summary>
        /// A value other than -1 or 1 keeps the previous Polarity text but still stores
        /// PolarityValue and raises the flag. The loop sends PolarityValue, not the text.
        /// </summary>
        public void SetPolarity(double polarity)
        {
            PolarityValue = polarity;
            if (polarity == -1)
            {
                Polarity = "NEGATIVE";
            }
            else if (polarity == 1)
            {
                Polarity = "POSITIVE";
            }

            UpdatePolarity = true;
        }

        public void SetDelay(double delay)
        {
            delay = delay.Range(Ranges.DelayMin, Ranges.DelayMax);
            if (Math.Abs(Delay - delay) < 0.01) { return; }

            Delay = delay;
            UpdateDelay = true;
        }

        public void SetRange(double range)
        {
            // Rounds to the nearest multiple of 7.671 before the bounds and the 0.01 check, e.g.
            // 20 / 7.671 = 2.61, plus 0.5 truncates to 3, giving 23.013.
            range = (int)(range / 7.671 + 0.5) * 7.671;
            range = range.Range(Ranges.RangeMin, Ranges.RangeMax);
            if (Math.Abs(Range - range) < 0.01) { return; }

            Range = range;
            UpdateRange = true;
        }

        public void SetGain(double gain)
        {
            gain = gain.Range(Ranges.GainMin, Ranges.GainMax);

            if (Math.Abs(Gain - gain) < 0.01) { return; }

            Gain = gain;
            UpdateGain = true;
        }

        public void Capture() => _capturePending = true;

        /// <summary>
        /// The results of the setup commands are ignored, except for WriteReference: its failure
        /// throws into the catch, which closes the port and returns false. ReadParameters loads the
        /// unit's current values before the loop, so the Set comparisons start from them.
        /// </summary>
        public bool Run()
        {
            try
            {
                _capturePending = false;

                if (!_max2Serial.ConnectToMax2()) { return false; }
                _max2Serial.Command("REDRAW\r\n");
                // The unit enum's integer value is sent as text.
                _max2Serial.Command("UNITS {0}\r\n", Convert.ToInt32(_unit).ToString());
                _max2Serial.Command("LIVELOG\r\n");

                if (Reference == null)
                {
                    _max2Serial.Command("BOLT {0}\r\n", "1");
                    _max2Serial.Command("CLEAR\r\n");
                    _max2Serial.Command("VELOCITY {0}\r\n", Material);
                    _max2Serial.Command("APPROXLEN {0}\r\n", ApproxLength);
                }
                else
                {
                    if (!_max2Serial.WriteReference(Reference))
                    {
                        throw new Exception("Failed to setup the MAX II");
                    }
                    Thread.Sleep(100);
                    _max2Serial.Command("DELTA {0}\r\n", "1");
                }

                _max2Serial.Command("REDRAW\r\n");
                Thread.Sleep(500);

                ReadParameters(_max2Serial);

                DoWork += ReaderThread;
                // The serial object is passed as the worker argument, and ReaderThread casts it
                // back to Max2Serial.
                RunWorkerAsync(_max2Serial);
                return true;
            }
            catch (Exception e)
            {
                Logger.Log(e);
                _max2Serial?.Close();
                return false;
            }
        }

        private void ReaderThread(object sender, DoWorkEventArgs e)
        {
            const long SampleRate = 100; // Miliseconds
            var serial = e.Argument as Max2Serial;
            var sw = new Stopwatch();

            try
            {
                do
                {
                    sw.Restart();

                    // Auto set runs first in the cycle, so its ReadParameters happens before any
                    // queued value is sent.
                    if (AutoSet) { PerformAutoSet(serial); }
                    if (UpdateGate) { serial.Command("GATE1 {0}\r\n", Gate); }
                    if (UpdateThreshold) { serial.Command("THRESH1 {0}\r\n", Threshold); }
                    if (UpdatePolarity) { serial.Command("POLARITY {0}\r\n", PolarityValue); }
                    if (UpdateDelay) { serial.Command("DELAY {0}\r\n", Delay); }
                    if (UpdateRange) { serial.Command("RANGE {0}\r\n", Range); }
                    if (UpdateGain) { serial.Command("GAIN {0}\r\n", Gain); }

                    Graph = serial.ReadGraph();

                    Length = ReadLength(serial);
                    Correlation = ReadCorrelation(serial);
                    Overlay = ReadOverlay(serial);
                    Temperature = ReadTemperature(serial);

                    ReportProgress(0);

                    // Sleeps for the rest of the 100 ms period. A cycle that took longer starts
                    // the next one at once.
                    Thread.Sleep(Math.Max(0, (int)(SampleRate - sw.ElapsedMilliseconds)));
                } while (!CancellationPending && !_capturePending);

                if (CancellationPending) { e.Cancel = true; }
                else
                {
                    Console.Beep();
                    // An incomplete final sample marks the run cancelled, so the completion
                    // handler sees Cancelled instead of a false Result.
                    e.Result = CaptureData(serial) && IsValid();
                    e.Cancel = !(bool)e.Result;
                }
            }
            catch(Exception)
            {
                e.Cancel = true;
                // Any failure in the loop or in the capture becomes this message, which
                // BackgroundWorker hands to the completion handler as Error.
                throw new Exception("Connection with the ultrasonic bolt tension monitor was lost");
            }
            finally
            {
                // Closed on every exit path, so the port is free for the next ConnectToMax2.
                serial.Close();
            }
        }

        /// <summary>
        /// Shows a wait message through ReportProgress, then allows 10 seconds for the auto set
        /// reply. On success the new parameters are read back and the message is cleared. On
        /// failure or error the unit is sent MEASURE and a failure message is set.
        /// </summary>
        private void PerformAutoSet(Max2Serial serial)
        {
            try
            {
                Message = "Please wait for Auto Set to complete...";
                ReportProgress(0);
                var success = serial.Command("AUTOSET\r\n", 10_000);
                if (!success.HasValue || !success.Value)
                {
                    Logger.Log("Could not auto set max2");
                    // This empty exception only routes the failure into the catch block.
                    throw new Exception();
                }

                ReadParameters(serial);
                Message = null;
            }
            catch
            {
                // The message stays on screen until a later auto set succeeds.
                serial.Command("MEASURE\r\n", 1000);
                Message = "Unable to find stable echo";
            }
        }

        /// <summary>
        /// Each value is kept only when its read succeeds, so a failed query leaves the previous
        /// property value. Polarity is stored as the raw reply text.
        /// </summary>
        private void ReadParameters(IMax2Serial serial)
        {
            // Read the parameters from the MAX-II unit
            if (serial.ReadDouble("GATE1 {0}\r\n", "?") is double gate) { Gate = gate; Debug.WriteLine("Gate " + Gate); }
            if (serial.ReadDouble("THRESH1 {0}\r\n", "?") is double threshold) { Threshold = threshold; Debug.WriteLine("Threshold " + Threshold); }
            var polarity = serial.ReadString("POLARITY {0}\r\n", "?");
            if (polarity?.Length > 0) { Polarity = polarity; Debug.WriteLine("Polarity " + Polarity); }
            if (serial.ReadDouble("GAIN {0}\r\n", "?") is double gain) { Gain = gain; Debug.WriteLine("Gain " + Gain); }
            if (serial.ReadDouble("DELAY {0}\r\n", "?") is double delay) { Delay = delay; Debug.WriteLine("Delay " + Delay); }
            if (serial.ReadDouble("RANGE {0}\r\n", "?") is double range) { Range = range; Debug.WriteLine("Range " + Range); }
        }

        private double? ReadTemperature(Max2Serial serial)
        {
            if (serial.ReadDouble("TEMP {0}\r\n", "?") is double temp)
            {
                return temp;
            }

            return null;
        }

        private double? ReadLength(Max2Serial serial)
        {
            // Matches Run's setup: BOLT 1 for a new bolt, DELTA 1 when a reference was written.
            if (Reference == null) { return serial.ReadDouble("BOLT {0}\r\n", "1"); }
            else { return serial.ReadDouble("DELTA {0}\r\n", "1"); }
        }

        private double? ReadCorrelation(Max2Serial serial)
        {
            var correlation = Reference == null ? serial.ReadInt("STABILITY\r\n") : serial.ReadInt("CORRQ\r\n");
            // A failed read reports 0 rather than null, so Correlation is never null after a
            // cycle.
            if (correlation == null) { return 0; }
            return correlation.Value;
        }

        /// <summary>
        /// The result of SAMPLE is not checked. Each value is stored on its property before it is
        /// checked, so a failed capture leaves the partial values visible. Without a reference,
        /// success also needs a valid reference block, which becomes Reference.
        /// </summary>
        private bool CaptureData(Max2Serial serial)
        {
            serial.Command("SAMPLE\r\n");
            var graph = serial.ReadGraph();
            Graph = graph;
            if (graph == null) { return false; }
            
            var length = ReadLength(serial);
            Length = length;
            if (length.IsNaN()) { return false; }

            var temperature = ReadTemperature(serial);
            Temperature = temperature;
            if (temperature.IsNaN()) { return false; }

            if(Reference != null) { return true; }

            // If the transducer is connected, store the reference
            var reference = serial.ReadReference();
            Reference = reference;
            return reference != null;
        }

        private Point? ReadOverlay(Max2Serial serial)
        {
            var overlay = serial.ReadOverlay();
            // Maps the device X from the 250-sample graph onto the range axis, scaled by 0.97 and
            // offset by Delay, e.g. X = 125, Range = 100, Delay = 5 gives 0.5 × 100 × 0.97 + 5 =
            // 53.5. Y is kept as it is.
            if (overlay != null) { return new Point(overlay.Value.X / 250 * Range * 0.97 + Delay, overlay.Value.Y); }
            return null;
        }
    }
}
