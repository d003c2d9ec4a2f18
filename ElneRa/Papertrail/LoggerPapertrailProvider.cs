/*
 * Forwards Microsoft.Extensions.Logging entries to a syslog host over UDP. CreateLogger gives each
 * category a nested logger that holds the provider. That logger's Log checks the level, formats
 * the message, appends any exception and passes the text to the provider's Send. Send builds one
 * syslog line and sends it through the single UdpClient that all loggers share. After Dispose,
 * sends on that client throw inside Send's catch, so later entries are dropped.
 */
using System;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Logging;

namespace ElneRa.Papertrail
{
    /// <summary>
    /// Sends each log entry as one syslog line over UDP to the Papertrail host; a failed send is
    /// dropped, so logging never breaks the caller.
    /// </summary>
    public class LoggerPapertrailProvider : ILoggerProvider
    {
        private readonly string _host;
        private readonly int _port;
        private readonly Func<string, LogLevel, bool> _filter;
        private readonly UdpClient _client = new UdpClient();

        public LoggerPapertrailProvider(string host, int port, Func<string, LogLevel, bool> filter)
        {
            _host = host;
            _port = port;
            _filter = filter;
        }

        public ILogger CreateLogger(string categoryName)
        {
            return new PapertrailLogger(this, categoryName);
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        private void Send(string categoryName, LogLevel logLevel, string message)
        {
            // Facility 1 (user); the severity follows the log level, e.g. Error gives <11>.
            var severity = logLevel switch { LogLevel.Critical => 2, LogLevel.Error => 3, LogLevel.Warning => 4, LogLevel.Information => 6, _ => 7 };
            // The fields follow the RFC 5424 order: version 1, UTC timestamp in round-trip format,
            // host name, app name, then '-' for process id, message id and structured data.
            var line = $"<{8 + severity}>1 {DateTime.UtcNow:o} {Environment.MachineName} ElneRa - - - {categoryName}: {message}";
            var bytes = Encoding.UTF8.GetBytes(line);
            try
            {
                _client.Send(bytes, bytes.Length, _host, _port);
            }
            catch (Exception)
            {
                // no network or no such host: the line is dropped
            }
        }

        private class PapertrailLogger : ILogger
        {
            private readonly LoggerPapertrailProvider _provider;
            private readonly string _categoryName;

            public PapertrailLogger(LoggerPapertrailProvider provider, string categoryName)
            {
                _provider = provider;
                _categoryName = categoryName;
            }

            /// <summary>
            /// The scope state is never read, so scopes add nothing to the lines.
            /// </summary>
            public IDisposable BeginScope<TState>(TState state) => NoopDisposable.Instance;

            /// <summary>
            /// None is never logged; with no filter every other level passes, otherwise the filter
            /// decides per category and level.
            /// </summary>
            public bool IsEnabled(LogLevel logLevel) =>
                logLevel != LogLevel.None && (_provider._filter == null || _provider._filter(_categoryName, logLevel));

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (!IsEnabled(logLevel)) return;
                var message = formatter(state, exception);
                // The exception's ToString, stack trace included, is appended after a space on the
                // same line.
                if (exception != null) message += " " + exception;
                _provider.Send(_categoryName, logLevel, message);
            }
        }
    }
}
