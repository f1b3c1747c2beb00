using System;
using System.Globalization;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common
{
    /// <summary>
    /// Compares the version strings of catalogs and inventories (e.g. "22.200.0.6", "1.12.0", "A12", "6.0.9414.1").
    /// </summary>
    public static class Versioning
    {
        private static readonly char[] _Separators = { '.', ',', '-', '_', ' ' };

        /// <summary>
        /// Compares two versions part by part: numeric parts by value, other parts as text (ignoring case); a
        /// missing part counts as 0, an empty or missing version is the lowest.
        /// </summary>
        /// <param name="version">The version to compare.</param>
        /// <param name="otherVersion">The version it is compared with.</param>
        /// <returns>Whether <paramref name="version"/> is lesser than, equal to or greater than <paramref name="otherVersion"/>.</returns>
        public static VersionCompareResult VersionCompare(string version, string otherVersion)
        {
            bool isEmpty = string.IsNullOrWhiteSpace(version);
            bool isOtherEmpty = string.IsNullOrWhiteSpace(otherVersion);
            if (isEmpty || isOtherEmpty)
            {
                return isEmpty && isOtherEmpty
                    ? VersionCompareResult.VersionEqual
                    : (isEmpty ? VersionCompareResult.VersionLesser : VersionCompareResult.VersionGreater);
            }

            string[] parts = version.Trim().Split(_Separators, StringSplitOptions.RemoveEmptyEntries);
            string[] otherParts = otherVersion.Trim().Split(_Separators, StringSplitOptions.RemoveEmptyEntries);
            int count = Math.Max(parts.Length, otherParts.Length);
            for (int index = 0; index < count; index++)
            {
                string part = index < parts.Length ? parts[index] : "0";
                string otherPart = index < otherParts.Length ? otherParts[index] : "0";
                int result = ComparePart(part, otherPart);
                if (result != 0)
                {
                    return result < 0 ? VersionCompareResult.VersionLesser : VersionCompareResult.VersionGreater;
                }
            }

            return VersionCompareResult.VersionEqual;
        }

        private static int ComparePart(string part, string otherPart)
        {
            if (ulong.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out ulong number) &&
                ulong.TryParse(otherPart, NumberStyles.None, CultureInfo.InvariantCulture, out ulong otherNumber))
            {
                return number.CompareTo(otherNumber);
            }

            // Letter-prefixed revisions such as A09 and A10: compare the text, then the number that follows.
            string prefix = part.TrimEnd("0123456789".ToCharArray());
            string otherPrefix = otherPart.TrimEnd("0123456789".ToCharArray());
            int prefixResult = string.Compare(prefix, otherPrefix, StringComparison.OrdinalIgnoreCase);
            if (prefixResult == 0 &&
                ulong.TryParse(part.Substring(prefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out ulong suffix) &&
                ulong.TryParse(otherPart.Substring(otherPrefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out ulong otherSuffix))
            {
                return suffix.CompareTo(otherSuffix);
            }

            return prefixResult != 0 ? prefixResult : string.Compare(part, otherPart, StringComparison.OrdinalIgnoreCase);
        }
    }
}
