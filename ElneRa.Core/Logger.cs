using System;
using System.Diagnostics;
using SimpleSyslog;

namespace ElneRa.Core
{
    /// <summary>
    /// Program-wide log: every entry goes to the debug output and to the remote syslog that App
    /// initialises; before that, or without a network, only the debug output gets it.
    /// </summary>
    public static class Logger
    {
        public static void Log(string message)
        {
            Debug.WriteLine(message);
            Syslog.Error(message);
        }

        public static void Log(Exception exception)
        {
            Log(exception.ToString());
        }

        public static void Log(string message, Exception exception)
        {
            Log($"{message}: {exception}");
        }

        public static void LogInfo(string message)
        {
            Debug.WriteLine(message);
            Syslog.Info(message);
        }
    }
}
