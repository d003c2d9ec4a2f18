using System;
using Microsoft.Extensions.Logging;

namespace ElneRa.Papertrail;

public static class LoggerPapertrailExtensions
{
    /// <summary>
    /// Add Papertrail to the logging pipeline
    /// </summary>
    /// <param name="factory">The logger factory to configure</param>
    /// <param name="papertrailSetting">Host and port of the Papertrail endpoint</param>
    /// <param name="filter">Filter</param>
    /// <returns>The <see cref="ILoggerFactory"/> so that additional calls can be chained</returns>
    public static ILoggerFactory AddLoggerPapertrail(
        this ILoggerFactory factory,
        PapertrailSetting papertrailSetting,
        Func<string, LogLevel, bool>? filter = null)
    {
        // papertrailSetting must not be null, since it is dereferenced here. A null filter is
        // passed on unchanged to the provider.
        factory.AddProvider(new LoggerPapertrailProvider(papertrailSetting.Host, papertrailSetting.Port, filter));
        return factory;
    }

}
