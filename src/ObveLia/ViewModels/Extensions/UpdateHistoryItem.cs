using System;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// One row of the update history list.
    /// </summary>
    public class UpdateHistoryItem
    {
        /// <summary>
        /// The name of the update.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The update type.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// When the update was installed.
        /// </summary>
        public DateTime DateUpdated { get; set; }

        /// <summary>
        /// The installed version.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// True if the entry is an Advanced Driver Restore installation.
        /// </summary>
        public bool IsAdvDrvRestoreUpdate { get; set; }
    }
}
