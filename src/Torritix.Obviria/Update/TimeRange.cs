using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// A time range that selects activity log entries.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class TimeRange
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeRange"/> class.
        /// </summary>
        /// <param name="from">The start of the range.</param>
        /// <param name="to">The end of the range.</param>
        public TimeRange(DateTime from, DateTime to)
        {
            From = from;
            To = to;
        }

        /// <summary>Gets the start of the range.</summary>
        [DataMember] public DateTime From { get; private set; }

        /// <summary>Gets the end of the range.</summary>
        [DataMember] public DateTime To { get; private set; }
    }

    /// <summary>
    /// The language of the activity log.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class Language
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Language"/> class.
        /// </summary>
        /// <param name="name">The culture name (e.g. "en-US").</param>
        public Language(string name)
        {
            Name = name;
        }

        /// <summary>Gets the culture name.</summary>
        [DataMember] public string Name { get; private set; }
    }

    /// <summary>
    /// The format of the activity log.
    /// </summary>
    [DataContract]
    [Serializable]
    public enum LogFormat
    {
        /// <summary>The enhanced format.</summary>
        [EnumMember]
        Enhanced
    }
}
