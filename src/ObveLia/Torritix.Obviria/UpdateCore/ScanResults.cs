using Torritix.GUI.Core.Constants;

namespace Torritix.Obviria.UpdateCore
{
    /// <summary>
    /// The outcome of a system scan (inventory collection) of the classic driver restore.
    /// </summary>
    public class ScanResults
    {
        /// <summary>
        /// How the scan ended.
        /// </summary>
        public ScanExitStates ExitState { get; set; }
    }
}
