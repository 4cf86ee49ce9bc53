/*
 * Adapts ILogger to log4net. Each instance wraps the log4net logger named for the type passed in.
 * The one-time setup sits under a process-wide lock, so loggers built at once on several threads
 * configure log4net only once.
 */
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Teldetia.Client.LogManger
{
    /// <summary>
    /// Writes through log4net. The first Logger configures log4net once, with a rolling file
    /// %APPDATA%\TeldeTia\Logs\Teldetia.Client.log.
    /// </summary>
    public class Logger : ILogger
    {
        /// <summary>
        /// _locker and _configured are static, so they are shared by every Logger.
        /// </summary>
        private static readonly object _locker = new object();
        private static bool _configured = false;
        private readonly ILog _log;

        public Logger(Type type)
        {
            lock (_locker)
            {
                if (!_configured)
                {
                    PatternLayout layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
                    layout.ActivateOptions();
                    RollingFileAppender appender = new RollingFileAppender
                    {
                        File = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TeldeTia", "Logs", "Teldetia.Client.log"),
                        AppendToFile = true,
                        RollingStyle = RollingFileAppender.RollingMode.Size,
                        MaximumFileSize = "5MB",
                        MaxSizeRollBackups = 5,
                        Layout = layout
                    };
                    // log4net applies the appender's properties only on ActivateOptions. Rolling
                    // at 5 MB with 5 backups keeps at most six files.
                    appender.ActivateOptions();
                    // Configures the repository of this assembly, which is the one that
                    // LogManager.GetLogger(type) below uses.
                    BasicConfigurator.Configure(LogManager.GetRepository(typeof(Logger).Assembly), appender);
                    _configured = true;
                }
            }
            // The %logger pattern writes this type's full name on each line.
            _log = LogManager.GetLogger(type);
        }

        public void LogInfoMessage(string message)
        {
            _log.Info(message);
        }

        public void LogWarningMessage(string message)
        {
            _log.Warn(message);
        }

        public void LogError(string message)
        {
            _log.Error(message);
        }

        public void LogException(string message, Exception ex)
        {
            // log4net writes the exception after the message.
            _log.Error(message, ex);
        }
    }
}
