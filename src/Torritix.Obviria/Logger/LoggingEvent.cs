using System;
using System.Reflection;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// One entry written through an <see cref="ILog"/>.
    /// </summary>
    [Serializable]
    public class LoggingEvent
    {
        /// <summary>Creates an event stamped with the current local time.</summary>
        public LoggingEvent(string loggerName, LogLevel level, string message, Exception exceptionObject)
        {
            Timestamp = DateTime.Now;
            LoggerName = loggerName;
            Level = level;
            Message = message ?? string.Empty;
            ExceptionObject = exceptionObject;
        }

        /// <summary>When the event was logged.</summary>
        public DateTime Timestamp { get; }

        /// <summary>The name of the logger that logged the event.</summary>
        public string LoggerName { get; }

        /// <summary>The level of the event.</summary>
        public LogLevel Level { get; }

        /// <summary>The message text.</summary>
        public string Message { get; }

        /// <summary>The exception logged with the message, if any.</summary>
        public Exception ExceptionObject { get; }

        /// <summary>The version of the running program (the entry assembly, else this library).</summary>
        public static Version ServiceVersion { get; } =
            (Assembly.GetEntryAssembly() ?? typeof(LoggingEvent).Assembly).GetName().Version;
    }
}
