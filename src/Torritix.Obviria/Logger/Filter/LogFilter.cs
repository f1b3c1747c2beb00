namespace Torritix.Obviria.Logger.Filter
{
    /// <summary>
    /// Decides whether an appender takes an event. An appender takes an event that every filter of its list accepts.
    /// </summary>
    public abstract class LogFilter
    {
        /// <summary>True when the event may be appended.</summary>
        public abstract bool Accepts(LoggingEvent loggingEvent);
    }

    /// <summary>Accepts only events of one level.</summary>
    public class LevelMatchFilter : LogFilter
    {
        /// <summary>The level to accept.</summary>
        public LogLevel LogLevelToMatch { get; set; }

        /// <inheritdoc />
        public override bool Accepts(LoggingEvent loggingEvent) => loggingEvent.Level == LogLevelToMatch;
    }

    /// <summary>Accepts the events whose level lies between a minimum and a maximum, both included.</summary>
    public class LevelRangeFilter : LogFilter
    {
        /// <summary>The lowest level accepted.</summary>
        public LogLevel LogLevelMin { get; set; } = LogLevel.Debug;

        /// <summary>The highest level accepted.</summary>
        public LogLevel LogLevelMax { get; set; } = LogLevel.Fatal;

        /// <inheritdoc />
        public override bool Accepts(LoggingEvent loggingEvent) =>
            loggingEvent.Level >= LogLevelMin && loggingEvent.Level <= LogLevelMax;
    }
}
