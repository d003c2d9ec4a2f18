/*
 * Talks to a MAX2 unit over a serial port with CRLF-terminated text commands. Every exchange
 * follows the same path: discard pending input, write the command bytes, then Read polls the port
 * into the shared Buffer until the reply ends in a success or failure terminator, or the line
 * stays idle past the timeout. Command reports only whether a success terminator came back,
 * Request returns the reply bytes, and the Read helpers decode them. ConnectToMax2, TryOpen and
 * Open find the device by opening a port and asking for its serial number, and a port found by
 * scanning is saved in settings. Exchanges return false or null while Port is missing or closed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using ElneRa.Core.Extensions;
using ElneRa.Core.Services;

namespace ElneRa.Core.Hardware.Max2
{
    public class Max2Serial : IMax2Serial
    {
        /// <summary>
        /// Supplies the saved COM port name, and stores the port name again when ConnectToMax2
        /// finds the device by scanning.
        /// </summary>
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Used both to encode command text and to decode replies, and set as the port's own
        /// Encoding in TryOpen.
        /// </summary>
        public static Encoding Encoder { get; } = Encoding.UTF8;
        /// <summary>
        /// Forces a dot decimal separator so that doubles sent by Command(string, double) read the
        /// same on any machine culture, e.g. 12.5 goes out as "12.5" and not "12,5".
        /// </summary>
        private static readonly NumberFormatInfo NumberFormatInfo = new NumberFormatInfo { NumberDecimalSeparator = "." };

        private const int BaudRate = 115_200;
        private const int DataBits = 8;
        /// <summary>
        /// Default idle timeout in milliseconds for Read, and also the port's ReadTimeout.
        /// </summary>
        internal const int Timeout = 1000;
        private const Parity Parity = System.IO.Ports.Parity.None;
        private const StopBits StopBits = System.IO.Ports.StopBits.One;

        private SerialPort Port { get; set; }
        /// <summary>
        /// Shared receive buffer that each Read fills from index 0, so a reply is only valid until
        /// the next exchange. A reply larger than the buffer makes Port.Read throw, and the
        /// callers' catch blocks turn that into null or false.
        /// </summary>
        private byte[] Buffer = new byte[100000];

        public Max2Serial(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        /// <summary>
        /// Opens the existing Port or, when there is none yet, probes the saved port through
        /// TryOpen. On success, pending input and output are discarded either way.
        /// </summary>
        public bool Open()
        {
            // No saved port (a fresh install) leaves Port null; Command and Request then fail.
            if (Port == null && string.IsNullOrEmpty(_settingsService.Max2ComPort)) { return false; }
            // TryOpen assigns Port before it calls Open again, and keeps it only if the MAX2
            // answers, so Port is non-null from here on.
            if (Port == null) { return TryOpen(_settingsService.Max2ComPort); }
            // Already open: only stale bytes are flushed, so that the next reply is not mixed with
            // old data.
            if (Port.IsOpen)
            {
                Port.DiscardInBuffer();
                Port.DiscardOutBuffer();
                return true;
            }

            try
            {
                Port.Open();
                // Waits 100 ms after opening, then discards whatever arrived in that time.
                Thread.Sleep(100);
                Port.DiscardInBuffer();
                Port.DiscardOutBuffer();
                return true;
            }
            catch (Exception e)
            {
                Logger.Log(e);
                return false;
            }
        }

        /// <summary>
        /// Flushes both buffers before closing. Port itself is kept, so a later Open reopens the
        /// same port without probing.
        /// </summary>
        public void Close()
        {
            if (Port == null) { return; }
            if (Port.IsOpen)
            {
                Port.DiscardOutBuffer();
                Port.DiscardInBuffer();
                Port.Close();
            }
        }

        /// <summary>
        /// TryOpen uses this as its probe. Any non-empty reply that ends in the success terminator
        /// counts as finding the device.
        /// </summary>
        public string SerialNumber()
        {
            var response = Request("SN\r\n");
            if (response == null || response.Length == 0) { return null; }
            return Encoder.GetString(response);
        }

        /// <summary>
        /// Returns true when the reply ends in the success terminator. Returns false when the port
        /// is closed, when the reply ends in the failure terminator, or when the line stays idle
        /// for timeout ms. Returns null when writing or reading throws.
        /// </summary>
        public bool? Command(string command, long timeout = Timeout)
        {
            if (Port?.IsOpen != true)
            {
                return false;
            }

            try
            {
                Port.DiscardInBuffer();
                var commandBytes = Encoder.GetBytes(command);
                Port.Write(commandBytes, 0, commandBytes.Length);
                var response = Read(timeout);
                if (response == null) { Debug.WriteLine($"Got null commanding { command }"); }
                else { Debug.WriteLine($"Read: {Encoder.GetString(response)}"); }
                return response != null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The command is a format pattern, and arg fills its {0}.
        /// </summary>
        public bool? Command(string command, string arg) => Command(string.Format(command, arg));
        /// <summary>
        /// Doubles are written with at most three decimals and a dot, e.g. 3.14159 becomes "3.142"
        /// and 2.0 becomes "2".
        /// </summary>
        public bool? Command(string command, double value) => Command(string.Format(command, value.ToString("0.###", NumberFormatInfo)));

        /// <summary>
        /// Returns the reply without its terminator. With bytes of 0 or less the whole reply is
        /// kept. A positive count requires at least that many bytes and keeps only the last ones; a
        /// shorter reply gives null.
        /// </summary>
        public byte[] Request(string command, int bytes = 0)
        {
            if (Port?.IsOpen != true)
            {
                return null;
            }

            try
            {
                Port.DiscardInBuffer();
                var commandBytes = Encoder.GetBytes(command);
                Port.Write(commandBytes, 0, commandBytes.Length);
                // Always uses the default 1000 ms idle timeout, unlike Command, which takes a
                // timeout.
                var response = Read();

                if (response == null)
                {
                    return null;
                }

                if (bytes <= 0)
                {
                    bytes = response.Length;
                }
                else if (response.Length < bytes)
                {
                    return null;
                }

                // Trims from the front. E.g. a 510-byte reply with bytes = 501 returns reply bytes
                // 9 through 509.
                if (response.Length > bytes)
                {
                    var response2 = new byte[bytes];
                    Array.Copy(response, response.Length - bytes, response2, 0, bytes);
                    return response2;
                }

                return response;
            }
            catch (Exception e)
            {
                Logger.Log(e);
                return null;
            }
        }


        public byte[] Request(string command, object arg, int bytes = 0) => Request(string.Format(command, arg), bytes);
        /// <summary>
        /// Any exception thrown while reading or parsing ends in null, the same as a failed
        /// exchange.
        /// </summary>
        public double? ReadDouble(string command, string arg = "?")
        {
            try
            {
                var response = ReadString(command, arg);
                return response.ParseAsDouble();
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// An empty arg sends the command unformatted, so a command without a placeholder needs no
        /// argument; ReadInt relies on this.
        /// </summary>
        public string ReadString(string command, string arg)
        {
            var fixedCommand = command;
            if (arg.Length > 0)
            {
                fixedCommand = string.Format(command, arg);
            }

            Debug.WriteLine("Write: " + fixedCommand);
            var responseBytes = Request(fixedCommand);
            if (responseBytes == null)
            {
                return null;
            }

            var responseStr = Encoder.GetString(responseBytes);
            Debug.WriteLine("Read: " + responseStr);
            return responseStr;
        }

        public int? ReadInt(string command)
        {
            var responseStr = ReadString(command, "");
            // int.TryParse also gives null for a null reply or for one with a decimal point.
            if(int.TryParse(responseStr, out var value)) return value;
            return null;
        }

        /// <summary>
        /// Expects exactly 501 bytes that pass the 8-bit checksum, and uses two 250-sample halves
        /// of them. Each output sample averages the matching samples of both halves and inverts the
        /// result, e.g. 100 and 110 give 255 - 105 = 150. The output holds 250 bytes.
        /// </summary>
        public byte[] ReadGraph()
        {
            var data = Request("RFWAVE\r\n", 501);
            if (data == null || data.Length != 501 || !data.Checksum8())
            {
                return null;
            }

            var output = new byte[data.Length / 2];
            for (var a = 0; a < 250; a++)
            {
                output[a] = (byte)(255 - ((data[a] + data[a + 250]) >> 1));
            }

            return output;
        }

        /// <summary>
        /// The reply is split into CRLF-separated lines. The first line containing THRESH1 gives Y
        /// and the first line containing FLANK1 gives X, each from its second comma-separated
        /// field. A missing line, a missing field or a parse failure gives null.
        /// </summary>
        internal Point? ReadOverlay()
        {
            var response = Request("OVERLAY\r\n");

            if (response == null) return null;
            var lines = Encoder.GetString(response).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var threshold = lines.FirstOrDefault(line => line.Contains("THRESH1"));
            if (threshold == null) return null;
            var flank = lines.FirstOrDefault(line => line.Contains("FLANK1"));
            if (flank == null) return null;

            try
            {
                var delta = flank.Split(',')[1].ParseAsDouble();
                var amp = threshold.Split(',')[1].ParseAsDouble();

                return new Point(delta, amp);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Checks the reference block in four steps: two fixed header bytes, a big-endian total
        /// length in bytes 2 and 3 that must equal the reply length, and the 16-bit checksum. E.g.
        /// length bytes 0x01 and 0x2C give 256 + 44 = 300. Max2Thread later writes the block back
        /// unchanged through WriteReference.
        /// </summary>
        public byte[] ReadReference()
        {
            var response = Request("GETREF\r\n");
            if (response == null || response.Length < 4) { return null; }

            if (response[0] != 223) { return null; }
            if (response[1] != 200) { return null; }

            var length = (response[2] << 8) + response[3];
            if (length != response.Length) { return null; }

            if (!response.Checksum16()) { return null; }

            return response;
        }

        /// <summary>
        /// Writes the SETREF command and then the block itself with no reply in between. It needs a
        /// success reply afterwards, then waits 200 ms before returning true.
        /// </summary>
        public bool WriteReference(byte[] reference)
        {
            if (Port?.IsOpen != true)
            {
                return false;
            }

            try
            {
                var data = Encoder.GetBytes("SETREF\r\n");
                Port.DiscardInBuffer();
                Port.Write(data, 0, data.Length);
                Port.Write(reference, 0, reference.Length);

                var response = Read();
                if (response == null) { return false; }

                Thread.Sleep(200);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The timeout (1000 ms unless given) counts idle time only. The stopwatch restarts with
        /// each chunk, so a long reply may take longer as long as the gaps stay under it. The
        /// terminator is checked only at the end of the bytes received so far. It is stripped
        /// before returning, and the failure terminator yields null.
        /// </summary>
        private byte[] Read(long timeout = Timeout)
        {
            var time = new Stopwatch();
            time.Start();

            var length = 0;
            while (time.ElapsedMilliseconds < timeout)
            {
                var available = Port.BytesToRead;
                if (available <= 0)
                {
                    Thread.Sleep(1);
                }
                else
                {
                    time.Restart();
                    // Appends at offset length, so a reply that arrives in several chunks builds
                    // up contiguously before Pattern tests its end.
                    length += Port.Read(Buffer, length, available);
                    var result = Pattern(length);
                    if (result.HasValue)
                    {
                        // Take(length - 4) drops the 4-byte terminator. A reply made of the
                        // terminator alone therefore comes back empty, and SerialNumber treats an
                        // empty reply as no device.
                        return result.Value ? Buffer.Take(length - 4).ToArray() : null;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Turns lines of the form value:key into a map from key to value, e.g. "3:ALPHA" maps
        /// ALPHA to 3, and a later duplicate key overwrites an earlier one. A null reply makes
        /// GetString throw, and a line without two parts throws on parts[1]. Both cases return
        /// null.
        /// </summary>
        private Dictionary<string, string> GetList(string command)
        {
            try
            {
                var response = Encoder.GetString(Request(command));
                var elements = response.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                var list = new Dictionary<string, string>();
                foreach(var element in elements)
                {
                    var parts = element.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    list[parts[1]] = parts[0];
                }

                return list;
            }
            catch
            {
                return null;
            }
        }

        public void SetZeroFromCalibration(double? zero)
        {
            // A null zero does nothing. Open must succeed first, which with no Port in memory
            // means probing the saved port.
            if (zero == null || !Open()) { return; }
            Command(Max2Commands.CALZERO_N, zero.Value);
            // Closed again, as Max2Thread leaves it, so the next ConnectToMax2 can open the port.
            Close();
        }

        /// <summary>
        /// Looks up the folder's id in the project list and selects that project, then looks up the
        /// file's id in the log list and selects that log. Returns false for a missing name, the
        /// failing command's result if selecting the project fails, and null on any exception.
        /// </summary>
        public bool? SelectLog(string folder, string file)
        {
            try
            {
                var projects = GetList("DIRPROJ\r\n");
                // A null project list passes this check, because null == false is false. The
                // indexer below then throws into the catch, which returns null.
                if (projects?.ContainsKey(folder) == false) { return false; }

                var cmd = Command("PROJECT {0}\r\n", projects[folder]);
                if (cmd.IsNullOrFalse()) { return cmd; }
                    

                var logs = GetList("DIRLOG\r\n");
                if (!logs.ContainsKey(file)) { return false; }

                return Command("DATALOG {0}\r\n", logs[file]);

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true for the success terminator and false for the failure terminator. Returns
        /// null while neither terminator ends the data, so Read keeps waiting. Fewer than four
        /// bytes cannot hold a terminator.
        /// </summary>
        private bool? Pattern(int length)
        {
            if (length < 4) { return null; }
            switch (Buffer[length - 4])
            {
                case 79:
                    if (Buffer[length - 3] == 75 && Buffer[length - 2] == 13 && Buffer[length - 1] == 10)
                    {
                        return true;
                    }

                    break;

                case 78:
                    if (Buffer[length - 3] == 71 && Buffer[length - 2] == 13 && Buffer[length - 1] == 10)
                    {
                        return false;
                    }

                    break;
                default:
                    return null;
            }

            return null;
        }

        /// <summary>
        /// Builds a new port at 115200 baud, 8 data bits, no parity, one stop bit, with DTR on,
        /// then opens it and asks for the serial number. Port stays set only when that probe
        /// succeeds.
        /// </summary>
        private bool TryOpen(string comPort)
        {
            // A port left open by an earlier exchange would block opening the same port again.
            Close();
            Port = new SerialPort(comPort, BaudRate, Parity, DataBits, StopBits)
            {
                Handshake = Handshake.None,
                DtrEnable = true,
                ReadTimeout = Timeout,
                Encoding = Encoder
            };

            try
            {
                // Port is non-null here, so this Open takes the direct path and does not call back
                // into TryOpen.
                if (Open() && SerialNumber() != null) { return true; }
                Close();
                // Cleared so that the next Open rereads the saved port name instead of reusing a
                // port that did not answer.
                Port = null;
                return false;
            }
            catch (Exception e)
            {
                Logger.Log($"Could not open connection to MAX2 on {comPort}", e);
                return false;
            }
        }

        /// <summary>
        /// Tries the saved port first and then each port the system lists, stopping at the first
        /// one that answers. Only a port found by the scan is saved. The saved port can be probed
        /// twice, once directly and once in the scan. If none answers, Port ends null.
        /// </summary>
        public bool ConnectToMax2()
        {
            var savedPort = _settingsService.Max2ComPort;
            if (!string.IsNullOrEmpty(savedPort))
            {
                if (TryOpen(savedPort))
                {
                    return true;
                }
            }

            var portNames = SerialPort.GetPortNames();
            foreach (var port in portNames)
            {
                if (TryOpen(port))
                {
                    _settingsService.Max2ComPort = port;
                    _settingsService.Save();
                    Port.DiscardInBuffer();
                    Port.DiscardOutBuffer();
                    return true;
                }
            }

            return false;
        }
    }
}
