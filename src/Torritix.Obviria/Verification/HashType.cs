namespace Torritix.Obviria.Verification
{
    /// <summary>
    /// The hash algorithms of catalog and package hashes, named as the catalogs name them. The values rise with the
    /// strength of the algorithm, so that the strongest of several hashes can be picked by sorting.
    /// </summary>
    public enum HashType
    {
        /// <summary>MD5 (128 bits).</summary>
        MD5 = 0,

        /// <summary>SHA-1 (160 bits).</summary>
        SHA1 = 1,

        /// <summary>SHA-256.</summary>
        SHA256 = 2,

        /// <summary>SHA-384.</summary>
        SHA384 = 3,

        /// <summary>SHA-512.</summary>
        SHA512 = 4,
    }
}
