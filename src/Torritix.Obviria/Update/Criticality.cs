using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The urgency of an update. The catalog stores the number (Criticality@value); the numbers are those of the
    /// GUI's ComponentUrgencyType.
    /// </summary>
    [DataContract]
    [Serializable]
    public enum Criticality
    {
        /// <summary>Optional update.</summary>
        [EnumMember]
        Optional = 0,

        /// <summary>Critical (urgent) update.</summary>
        [EnumMember]
        Critical = 1,

        /// <summary>Recommended update.</summary>
        [EnumMember]
        Recommended = 2,

        /// <summary>Security update.</summary>
        [EnumMember]
        Security = 3
    }
}
