using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The algorithm of the hash that verifies a downloaded update package (parsed from the catalog's Hash@algorithm).
    /// </summary>
    [DataContract]
    [Serializable]
    public enum HashAlgorithm
    {
        /// <summary>MD5.</summary>
        [EnumMember]
        MD5,

        /// <summary>SHA-1.</summary>
        [EnumMember]
        SHA1,

        /// <summary>SHA-256.</summary>
        [EnumMember]
        SHA256,

        /// <summary>SHA-384.</summary>
        [EnumMember]
        SHA384,

        /// <summary>SHA-512.</summary>
        [EnumMember]
        SHA512
    }
}
