using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.ServiceShell.Logger
{
    /// <summary>
    /// Writes the activity log: the entries the update service keeps for its clients (what was asked, by which
    /// application, and what was installed). Each entry is one <c>LogEntry</c> XML element on its own line of
    /// <see cref="FilePathUtility.ActivityLogPathName"/>; the update service's <c>ActivityLog</c> reads them back.
    /// </summary>
    public static class ActivityLogger
    {
        /// <summary>The element of one entry.</summary>
        public const string LOG_ENTRY = "LogEntry";

        /// <summary>The attribute holding the entry's level.</summary>
        public const string LEVEL = "level";

        /// <summary>The attribute holding the entry's time (round-trip format).</summary>
        public const string TIME_STAMP = "timestamp";

        /// <summary>The attribute holding the application that the entry was written for.</summary>
        public const string SOURCE = "source";

        /// <summary>The element holding the message.</summary>
        public const string MESSAGE = "message";

        /// <summary>The element holding the method that wrote the entry.</summary>
        public const string TRACE = "trace";

        /// <summary>The element holding one named value of the entry (attributes name and value).</summary>
        public const string DATA = "data";

        private static readonly object _Sync = new object();

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ActivityLogger));

        /// <summary>
        /// Writes an activity log entry of the normal level for an application, and the same text to the log.
        /// </summary>
        /// <param name="log">The logger of the writing class.</param>
        /// <param name="applicationName">The application the activity is done for.</param>
        /// <param name="messageComponents">The message.</param>
        /// <param name="properties">The named values of the entry.</param>
        /// <param name="method">The method that writes the entry.</param>
        public static void ActivityNormal(this ILog log, string applicationName, string messageComponents, LogPropertyDictionary properties = null, string method = null)
        {
            log.Info($"[{applicationName}] {messageComponents}");

            var entry = new XElement(
                LOG_ENTRY,
                new XAttribute(LEVEL, "Normal"),
                new XAttribute(TIME_STAMP, DateTime.Now.ToString("o")),
                new XAttribute(SOURCE, applicationName ?? string.Empty),
                new XElement(MESSAGE, messageComponents ?? string.Empty));

            if (!string.IsNullOrEmpty(method))
            {
                entry.Add(new XElement(TRACE, method));
            }

            if (properties != null)
            {
                entry.Add(properties.Select(item => new XElement(DATA, new XAttribute("name", item.Key), new XAttribute("value", item.Value?.ToString() ?? string.Empty))));
            }

            try
            {
                lock (_Sync)
                {
                    string path = FilePathUtility.ActivityLogPathName;
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.AppendAllText(path, entry.ToString(SaveOptions.DisableFormatting) + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                _Logger.Warn("Unable to write the activity log", ex);
            }
        }
    }
}
