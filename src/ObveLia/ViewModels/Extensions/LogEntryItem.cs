using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// One row of the activity log list.
    /// </summary>
    public class LogEntryItem
    {
        /// <summary>
        /// The log entry.
        /// </summary>
        public LogEntry Entry { get; set; }

        /// <summary>
        /// True if the entry has data beyond its message.
        /// </summary>
        public bool HasMoreInfo { get; set; }

        /// <summary>
        /// The kind of the entry's data (a <see cref="LogDataType"/> value).
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// True if the entry reports an error.
        /// </summary>
        public bool IsError { get; set; }
    }
}
