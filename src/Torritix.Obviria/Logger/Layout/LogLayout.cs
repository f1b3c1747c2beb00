using System;

namespace Torritix.Obviria.Logger.Layout
{
    /// <summary>
    /// Turns an event into the text an appender writes.
    /// </summary>
    public abstract class LogLayout
    {
        /// <summary>
        /// True when the layout leaves the exception out, so that the appender adds it after the formatted text.
        /// </summary>
        public bool IgnoresException { get; set; } = true;

        /// <summary>Formats the event, without a line terminator.</summary>
        public abstract string Format(LoggingEvent loggingEvent);
    }

    /// <summary>"LEVEL - message".</summary>
    public class SimpleLayout : LogLayout
    {
        /// <inheritdoc />
        public override string Format(LoggingEvent loggingEvent) =>
            $"{loggingEvent.Level.ToString().ToUpperInvariant()} - {loggingEvent.Message}";
    }

    /// <summary>A layout given by a function of the event.</summary>
    public class PatternLayout : LogLayout
    {
        private readonly Func<LoggingEvent, string> _Pattern;

        /// <summary>The default pattern: time, thread, level, logger and message.</summary>
        public static readonly Func<LoggingEvent, string> DefaultPattern = loggingEvent =>
            $"[{loggingEvent.Timestamp:yyyy-MM-dd HH:mm:ss.fff}] [{System.Threading.Thread.CurrentThread.ManagedThreadId}] " +
            $"{loggingEvent.Level.ToString().ToUpperInvariant()} {loggingEvent.LoggerName} - {loggingEvent.Message}";

        /// <summary>Creates the layout from its pattern function.</summary>
        public PatternLayout(Func<LoggingEvent, string> pattern)
        {
            _Pattern = pattern ?? throw new ArgumentNullException(nameof(pattern));
        }

        /// <inheritdoc />
        public override string Format(LoggingEvent loggingEvent) => _Pattern(loggingEvent);
    }
}
