using System;

namespace ElneRa.Core.Services
{
    public static class Utilities
    {
        /// <summary>
        /// The folder the program runs from, without a trailing separator; data and settings files
        /// are kept beside the program.
        /// </summary>
        public static string GetExecutionDirectory => AppContext.BaseDirectory.TrimEnd('\\', '/');
    }
}
