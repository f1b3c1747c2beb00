using System;
using System.Diagnostics;
using Torritix.Obviria.Logger.Appender;

namespace Torritix.Obviria.ServiceShell.Logger
{
    /// <summary>
    /// Writes events to the Windows Application event log under a source, with the entry type of their level (it
    /// keeps the <see cref="Torritix.Obviria.Logger.Layout.SimpleLayout"/>, whose text starts with the level). Under Mono the event log is Mono's
    /// (by default it discards the entries unless MONO_EVENTLOG_TYPE selects a store).
    /// </summary>
    public class EventLogAppender : LogAppender
    {
        private readonly string _Source;

        /// <summary>Creates the appender of the event source.</summary>
        public EventLogAppender(string source)
        {
            this._Source = source;
        }

        /// <inheritdoc />
        protected override void Append(string text)
        {
            // The text starts with the level (SimpleLayout: "LEVEL - message").
            EventLogEntryType entryType = EventLogEntryType.Information;
            if (text.StartsWith("ERROR", StringComparison.Ordinal) || text.StartsWith("FATAL", StringComparison.Ordinal))
            {
                entryType = EventLogEntryType.Error;
            }
            else if (text.StartsWith("WARN", StringComparison.Ordinal))
            {
                entryType = EventLogEntryType.Warning;
            }

            try
            {
                EventLog.WriteEntry(this._Source, text, entryType);
            }
            catch (Exception)
            {
                // No event log (or no right to create the source): the other appenders still log the event.
            }
        }
    }
}
