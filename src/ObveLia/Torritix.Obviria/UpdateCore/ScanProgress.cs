namespace Torritix.Obviria.UpdateCore
{
    /// <summary>
    /// Progress of a system scan (inventory collection) of the classic driver restore: how many inventory components
    /// have been collected.
    /// </summary>
    public class ScanProgress
    {
        /// <summary>
        /// The number of inventory components collected so far.
        /// </summary>
        public int CompletedInvComponents { get; set; }

        /// <summary>
        /// The number of inventory components to collect.
        /// </summary>
        public int TotalInvComponents { get; set; }
    }
}
