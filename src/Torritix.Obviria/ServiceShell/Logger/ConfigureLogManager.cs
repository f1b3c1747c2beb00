using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Logger.Appender;
using Torritix.Obviria.Logger.Filter;
using Torritix.Obviria.Logger.Layout;

namespace Torritix.Obviria.ServiceShell.Logger
{
    /// <summary>
    /// Sets up the service's logging in the current application domain: the debugger output (DebugView), the
    /// Windows event log (warnings and above) and the service log file
    /// <c>&lt;service data folder&gt;/Log/ServiceShell.log</c>, which all domains of the service share.
    /// Each setup runs once per application domain.
    /// </summary>
    public static class ConfigureLogManager
    {
        /// <summary>The folder of the log files, below the service data folder.</summary>
        public const string LogFolderName = "Log";

        /// <summary>The service log file name.</summary>
        public const string LogFileName = "ServiceShell.log";

        /// <summary>The event log source of the service.</summary>
        public const string EventLogSource = "TorritixClientManagementService";

        private static int _DebugConfigured;
        private static int _EventLogConfigured;
        private static int _LogFileConfigured;

        /// <summary>The path of the service log file.</summary>
        public static string LogFilePath => Path.Combine(FilePathUtility.UpdateServiceFullPath, LogFolderName, LogFileName);

        /// <summary>
        /// The whole setup (debugger output, event log, log file); run in each module's application domain.
        /// </summary>
        public static void Default()
        {
            DebugSetup();
            EventLogSetUp();
            LogFileSetup();
        }

        /// <summary>Writes every event to the debugger output (DebugView).</summary>
        public static void DebugSetup()
        {
            if (Interlocked.Exchange(ref _DebugConfigured, 1) == 0)
            {
                LogManager.Configure(Assembly.GetExecutingAssembly(), new DebugAppender() { Layout = new PatternLayout(PatternLayout.DefaultPattern) });
            }
        }

        /// <summary>Writes warnings, errors and fatal events to the Windows event log of the service.</summary>
        public static void EventLogSetUp()
        {
            if (Interlocked.Exchange(ref _EventLogConfigured, 1) == 0)
            {
                EventLogAppender appender = new EventLogAppender(EventLogSource);
                appender.FilterList.Add(new LevelRangeFilter() { LogLevelMin = LogLevel.Warn, LogLevelMax = LogLevel.Fatal });
                LogManager.Configure(Assembly.GetExecutingAssembly(), appender);
            }
        }

        /// <summary>
        /// Writes every event to the service log file, shared by the service's application domains (and processes)
        /// through an inter-process lock.
        /// </summary>
        public static void LogFileSetup()
        {
            if (Interlocked.Exchange(ref _LogFileConfigured, 1) == 0)
            {
                LogManager.Configure(
                    Assembly.GetExecutingAssembly(),
                    new FileAppender()
                    {
                        File = LogFilePath,
                        LockingModel = new FileAppender.InterProcessLock(),
                        Layout = new PatternLayout(loggingEvent =>
                            $"[{loggingEvent.Timestamp:yyyy-MM-dd HH:mm:ss.fff}] [{AppDomain.CurrentDomain.FriendlyName}] " +
                            $"[{Thread.CurrentThread.ManagedThreadId}] {loggingEvent.Level.ToString().ToUpperInvariant()} " +
                            $"{loggingEvent.LoggerName} - {loggingEvent.Message}"),
                    });
            }
        }
    }
}
