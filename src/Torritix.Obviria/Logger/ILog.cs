using System;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// A named logger. Each call creates a <see cref="LoggingEvent"/> that goes to every configured appender.
    /// </summary>
    public interface ILog
    {
        /// <summary>The name of the logger (the full name of the type it was created for).</summary>
        string Name { get; }

        /// <summary>Logs a message at debug level.</summary>
        void Debug(object message, Exception exception = null);

        /// <summary>Logs a message at info level.</summary>
        void Info(object message, Exception exception = null);

        /// <summary>Logs a message at warning level.</summary>
        void Warn(object message, Exception exception = null);

        /// <summary>Logs a message at error level.</summary>
        void Error(object message, Exception exception = null);

        /// <summary>Logs a message at fatal level.</summary>
        void Fatal(object message, Exception exception = null);
    }
}
