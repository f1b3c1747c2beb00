using System;
using System.Collections.Generic;

namespace Torritix.Obviria.ServiceShell.Logger
{
    /// <summary>
    /// The named values that an activity log entry carries besides its message (for example Type, ReleaseID,
    /// Version, Status of an installed package).
    /// </summary>
    [Serializable]
    public class LogPropertyDictionary : Dictionary<string, object>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogPropertyDictionary"/> class.
        /// </summary>
        public LogPropertyDictionary()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
