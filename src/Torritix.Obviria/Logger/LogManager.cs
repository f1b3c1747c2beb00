using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using Torritix.Obviria.Logger.Appender;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// Creates loggers and holds the appenders they write to. All assemblies of a process share one set of
    /// appenders; each <see cref="Configure"/> call adds to it.
    /// </summary>
    public static class LogManager
    {
        private static readonly ConcurrentDictionary<string, ILog> _Loggers = new ConcurrentDictionary<string, ILog>();
        private static readonly object _Lock = new object();
        private static LogAppender[] _Appenders = new LogAppender[0];

        /// <summary>
        /// When false, the exception of an event is dropped before it reaches the appenders
        /// (set while a service stops, when exceptions of closing channels are expected).
        /// </summary>
        public static bool IsExceptionEnabled { get; set; } = true;

        /// <summary>Returns the logger named after <paramref name="type"/>.</summary>
        public static ILog GetLogger(Type type) => GetLogger(type.FullName);

        /// <summary>Returns the logger of the given name.</summary>
        public static ILog GetLogger(string name) => _Loggers.GetOrAdd(name, n => new Log(n));

        /// <summary>Adds appenders for the loggers of <paramref name="assembly"/> (and of every other assembly).</summary>
        public static void Configure(Assembly assembly, params LogAppender[] appenders)
        {
            lock (_Lock)
            {
                var all = new List<LogAppender>(_Appenders);
                all.AddRange(appenders);
                _Appenders = all.ToArray();
            }
        }

        /// <summary>Closes and removes every appender.</summary>
        public static void Shutdown()
        {
            LogAppender[] appenders;
            lock (_Lock)
            {
                appenders = _Appenders;
                _Appenders = new LogAppender[0];
            }
            foreach (var appender in appenders)
            {
                appender.Close();
            }
        }

        internal static void Dispatch(LoggingEvent loggingEvent)
        {
            foreach (var appender in _Appenders)
            {
                try
                {
                    appender.DoAppend(loggingEvent);
                }
                catch
                {
                    // A failing appender must never break the caller.
                }
            }
        }

        private sealed class Log : ILog
        {
            public Log(string name) => Name = name;

            public string Name { get; }

            public void Debug(object message, Exception exception = null) => Write(LogLevel.Debug, message, exception);

            public void Info(object message, Exception exception = null) => Write(LogLevel.Info, message, exception);

            public void Warn(object message, Exception exception = null) => Write(LogLevel.Warn, message, exception);

            public void Error(object message, Exception exception = null) => Write(LogLevel.Error, message, exception);

            public void Fatal(object message, Exception exception = null) => Write(LogLevel.Fatal, message, exception);

            private void Write(LogLevel level, object message, Exception exception)
            {
                if (_Appenders.Length == 0)
                {
                    return;
                }
                Dispatch(new LoggingEvent(Name, level, message?.ToString(), IsExceptionEnabled ? exception : null));
            }
        }
    }
}
