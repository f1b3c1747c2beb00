using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Logger;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Reads the activity log that <see cref="ActivityLogger.ActivityNormal"/> writes and hands it to clients as a
    /// <c>LogEntries</c> XML document: the whole activity log in a time range, or the update history (the entries
    /// that record an installation, those of <c>Type</c> Install with a <c>Status</c> value).
    /// </summary>
    internal class ActivityLog
    {
        /// <summary>The root element of the document.</summary>
        public const string LOG_ENTRIES = "LogEntries";

        /// <summary>The version of the document format.</summary>
        public const string LOG_VERSION = "1.0";

        /// <summary>The named value that marks an entry of the update history.</summary>
        public const string HISTORY_STATUS = "Status";

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ActivityLog));

        /// <summary>
        /// Gets the activity log entries written within the time range.
        /// </summary>
        /// <param name="activityLogFilePath">The activity log file.</param>
        /// <param name="applicationName">The application asking.</param>
        /// <param name="timeRange">The time range of the entries.</param>
        /// <param name="language">The language of the client (the entries are stored in one language).</param>
        /// <param name="logFormat">The log format.</param>
        /// <param name="packageType">Zipped gives the document GZip-compressed, any other value plain.</param>
        /// <returns>The document as a stream.</returns>
        public Stream ActivityLogGetStream(string activityLogFilePath, string applicationName, TimeRange timeRange, Language language, LogFormat logFormat, PackageType packageType)
        {
            var entries = ReadEntries(activityLogFilePath).Where(entry =>
            {
                DateTime timestamp = GetTimestamp(entry);
                return (timeRange == null) || ((timestamp >= timeRange.From) && (timestamp <= timeRange.To));
            });

            _Logger.Debug($"Activity log for '{applicationName}' in {language?.Name} as {logFormat}");
            return ToStream(applicationName, entries, packageType == PackageType.Zipped);
        }

        /// <summary>
        /// Gets the update history: the entries that record the result of an installation.
        /// </summary>
        /// <param name="activityLogFilePath">The activity log file.</param>
        /// <param name="applicationName">The application asking.</param>
        /// <returns>The document as a stream.</returns>
        public Stream UpdateHistoryGetStream(string activityLogFilePath, string applicationName)
        {
            var entries = ReadEntries(activityLogFilePath).Where(entry =>
                entry.Elements(ActivityLogger.DATA).Any(data => (string)data.Attribute("name") == HISTORY_STATUS)
                && entry.Elements(ActivityLogger.DATA).Any(data => (string)data.Attribute("name") == "Type" && (string)data.Attribute("value") == "Install"));

            return ToStream(applicationName, entries, false);
        }

        private static IEnumerable<XElement> ReadEntries(string activityLogFilePath)
        {
            if (!File.Exists(activityLogFilePath))
            {
                yield break;
            }

            string[] lines;
            using (var stream = new FileStream(activityLogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                lines = reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }

            foreach (string line in lines)
            {
                XElement entry = null;
                try
                {
                    entry = XElement.Parse(line);
                }
                catch (XmlException ex)
                {
                    _Logger.Warn("Skipping a damaged activity log line: " + ex.Message);
                }

                if (entry != null)
                {
                    yield return entry;
                }
            }
        }

        private static DateTime GetTimestamp(XElement entry)
        {
            DateTime timestamp;
            return DateTime.TryParse((string)entry.Attribute(ActivityLogger.TIME_STAMP), null, System.Globalization.DateTimeStyles.RoundtripKind, out timestamp)
                ? timestamp
                : DateTime.MinValue;
        }

        private static Stream ToStream(string applicationName, IEnumerable<XElement> entries, bool zipped)
        {
            var document = new XDocument(new XElement(
                LOG_ENTRIES,
                new XAttribute("version", LOG_VERSION),
                new XAttribute("appname", applicationName ?? string.Empty),
                entries));

            var result = new MemoryStream();
            if (zipped)
            {
                using (var zip = new GZipStream(result, CompressionMode.Compress, true))
                {
                    document.Save(zip);
                }
            }
            else
            {
                document.Save(result);
            }

            result.Position = 0;
            return result;
        }
    }
}
