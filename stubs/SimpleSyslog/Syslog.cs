// Stand-in for SimpleSyslog (not served by the package registry): only the members this program calls.
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace SimpleSyslog
{
    /// <summary>
    /// Sends RFC 5424 lines over UDP. Callers never block on the network and never see an
    /// exception: lines are queued and a background task resolves the host and sends them.
    /// </summary>
    public static class Syslog
    {
        private const int SeverityError = 3;
        private const int SeverityInformational = 6;
        private static readonly TimeSpan ResolveRetry = TimeSpan.FromSeconds(30);

        private static readonly Channel<byte[]> Queue = Channel.CreateBounded<byte[]>(
            new BoundedChannelOptions(1000) { FullMode = BoundedChannelFullMode.DropOldest, SingleReader = true });
        private static readonly object Gate = new object();

        private static string _host;
        private static int _port;
        private static int _facility;
        private static string _appName;
        private static bool _echoToTrace;
        private static Task _sender;

        /// <param name="echoToTrace">Also write every line to System.Diagnostics.Trace (the debugger's output).</param>
        public static void Initialize(string host, int port, int facility, string appName, bool echoToTrace)
        {
            lock (Gate)
            {
                _host = host;
                _port = port;
                _facility = Math.Clamp(facility, 0, 23);
                _appName = string.IsNullOrWhiteSpace(appName) ? "-" : appName.Replace(' ', '_');
                _echoToTrace = echoToTrace;
                _sender ??= Task.Run(SendLoopAsync);
            }
        }

        public static void Info(string message) => Write(SeverityInformational, message);

        public static void Error(string message) => Write(SeverityError, message);

        private static void Write(int severity, string message)
        {
            try
            {
                if (_sender == null)
                {
                    return;
                }

                // <PRI>VERSION TIMESTAMP HOSTNAME APP-NAME PROCID MSGID STRUCTURED-DATA MSG
                var line = $"<{_facility * 8 + severity}>1 {DateTime.UtcNow:yyyy-MM-dd'T'HH:mm:ss.ffffff'Z'} " +
                           $"{Environment.MachineName} {_appName} {Environment.ProcessId} - - {message}";
                if (_echoToTrace)
                {
                    Trace.WriteLine(line);
                }

                Queue.Writer.TryWrite(Encoding.UTF8.GetBytes(line));
            }
            catch (Exception)
            {
                // Logging must never take the caller down.
            }
        }

        private static async Task SendLoopAsync()
        {
            UdpClient client = null;
            IPEndPoint endPoint = null;
            string resolvedFor = null;
            var nextResolve = DateTime.MinValue;

            await foreach (var datagram in Queue.Reader.ReadAllAsync())
            {
                try
                {
                    var target = $"{_host}:{_port}";
                    if (target != resolvedFor)
                    {
                        endPoint = null;
                        resolvedFor = target;
                        nextResolve = DateTime.MinValue;
                    }

                    if (endPoint == null && DateTime.UtcNow >= nextResolve)
                    {
                        nextResolve = DateTime.UtcNow + ResolveRetry;
                        var addresses = await Dns.GetHostAddressesAsync(_host);
                        var address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
                        if (address != null)
                        {
                            endPoint = new IPEndPoint(address, _port);
                            client?.Dispose();
                            client = new UdpClient(address.AddressFamily);
                        }
                    }

                    // Lines written while the host cannot be resolved are dropped.
                    if (endPoint != null)
                    {
                        await client.SendAsync(datagram, datagram.Length, endPoint);
                    }
                }
                catch (Exception)
                {
                    // Unreachable network or failed lookup: drop the line and carry on.
                }
            }
        }
    }
}
