using Torritix.GUI.Core.Constants;

namespace Torritix.Obviria.UpdateCore
{
    /// <summary>
    /// A driver being installed by the classic driver restore, with its installation state.
    /// </summary>
    public class DriverInformation
    {
        /// <summary>
        /// The release ID of the driver.
        /// </summary>
        public string ReleaseID { get; set; }

        /// <summary>
        /// The name of the driver.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The installation state.
        /// </summary>
        public DriverUpdateState State { get; set; }
    }
}
