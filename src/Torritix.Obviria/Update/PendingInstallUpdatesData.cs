using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The updates that were downloaded and wait to be installed (after a reboot).
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class PendingInstallUpdatesData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PendingInstallUpdatesData"/> class.
        /// </summary>
        /// <param name="pendingInstallUpdates">The pending updates.</param>
        public PendingInstallUpdatesData(List<TorritixUpdatePackageInfo> pendingInstallUpdates)
        {
            PendingInstallUpdates = pendingInstallUpdates ?? new List<TorritixUpdatePackageInfo>();
        }

        /// <summary>Gets the pending updates.</summary>
        [DataMember] public List<TorritixUpdatePackageInfo> PendingInstallUpdates { get; private set; }
    }
}
