using System;
using Torritix.GUI.Core.Constants;
using Torritix.RALTARIO.ViewModels.Extensions;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for the SideBarViewModel class
    /// </summary>
    public interface ISideBarViewModel : IViewModel
    {
        /// <summary>
        /// Model name for the Main View
        /// </summary>
        string ModelName { get; }

        /// <summary>
        /// Service Tag
        /// </summary>
        string ServiceTag { get; }

        /// <summary>
        /// DateTime the last update check occurred
        /// </summary>
        DateTime LastCheckForUpdates { get; }

        /// <summary>
        /// Refreshes the detailed System Model and Service Tag information
        /// </summary>
        void Refresh();

        /// <summary>
        /// DateTime the last update install occurred
        /// </summary>
        DateTime LastInstallUpdates { get; }

        /// <summary>
        /// The type of system
        /// </summary>
        SystemType SystemType { get; }

        /// <summary>
        /// Determines if the links to other parts of the application are enabled (like when the Update
        /// process is processing
        /// </summary>
        bool IsLinksEnabled { get; set; }

        /// <summary>
        /// Returns a flag signaling whether or not the app is currently busy working or idle
        /// </summary>
        bool IsAppIdle { get; }
    }
}
