using System;
using System.Collections.Generic;
using Torritix.GUI.Core.Constants;

namespace Torritix.GUI.Core.Extensions
{
    /// <summary>
    /// One entry of the activity log or of the update history, as read from the service's log XML
    /// (element <see cref="LogEntryXmlFields.LOG_ENTRY"/> with the fields named in <see cref="LogEntryXmlFields"/>).
    /// </summary>
    public class LogEntry
    {
        /// <summary>
        /// Gets or sets the level of the entry.
        /// </summary>
        public LogLevel Level { get; set; }

        /// <summary>
        /// Gets or sets the time the entry was written.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the source (application) that wrote the entry.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the message of the entry.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the named data values of the entry (e.g. Name, UpdateType, VendorVersion, Process, Type).
        /// </summary>
        public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }
}
