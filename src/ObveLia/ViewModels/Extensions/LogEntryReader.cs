using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// Reads the service's logs (activity log, update history): an XML document with a LogEntries root and one
    /// LogEntry element per entry, whose level, timestamp, source, message and trace are attributes or child
    /// elements (names ignore case), and one data element per named value (attributes name and value, as the
    /// service's ActivityLogger writes them).
    /// </summary>
    public static class LogEntryReader
    {
        /// <summary>
        /// Reads the entries of a log.
        /// </summary>
        /// <param name="log">The log stream (read to its end and disposed).</param>
        /// <returns>The entries in the order of the log.</returns>
        public static List<LogEntry> Read(Stream log)
        {
            XDocument document;
            using (log)
            {
                document = XDocument.Load(log);
            }

            return document.Root == null
                ? new List<LogEntry>()
                : document.Root.Elements().Where(e => Is(e.Name, LogEntryXmlFields.LOG_ENTRY)).Select(ToLogEntry).ToList();
        }

        private static LogEntry ToLogEntry(XElement element)
        {
            var entry = new LogEntry
            {
                Source = Value(element, LogEntryXmlFields.SOURCE),
                Message = Value(element, LogEntryXmlFields.MESSAGE),
            };

            LogLevel level;
            if (Enum.TryParse(Value(element, LogEntryXmlFields.LEVEL), true, out level))
            {
                entry.Level = level;
            }

            DateTime timestamp;
            if (DateTime.TryParse(Value(element, LogEntryXmlFields.TIME_STAMP), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out timestamp))
            {
                entry.Timestamp = timestamp;
            }

            foreach (XElement data in element.Elements().Where(e => Is(e.Name, LogEntryXmlFields.DATA)))
            {
                entry.Data[(string)data.Attribute("name")] = (string)data.Attribute("value");
            }

            return entry;
        }

        private static string Value(XElement element, string name)
        {
            XAttribute attribute = element.Attributes().FirstOrDefault(a => Is(a.Name, name));
            if (attribute != null)
            {
                return attribute.Value;
            }
            return element.Elements().FirstOrDefault(e => Is(e.Name, name))?.Value;
        }

        private static bool Is(XName name, string expected)
        {
            return string.Equals(name.LocalName, expected, StringComparison.OrdinalIgnoreCase);
        }
    }
}
