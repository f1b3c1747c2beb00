namespace Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common
{
    #region Driver Loader

    /// <summary>
    /// Results of the version comparison.
    /// </summary>
    public enum VersionCompareResult
    {
        /// <summary>
        /// The values 0, 1 and 2 rise in step with the comparison, from lesser to greater.
        /// </summary>
        VersionLesser = 0x00000000, VersionEqual, VersionGreater
    }
    #endregion
}
