using System;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for the MainViewModel class
    /// </summary>
    public interface IMainViewModel : IViewModel
    {
        /// <summary>
        /// The version and build number of the current application
        /// </summary>
        String Version { get; }

        /// <summary>
        /// Event handler raised by System Information framework indicating the system inventory has changed
        /// </summary>
        void SystemInventoryChanged(object sender);

        /// <summary>
        /// Application Error Handler. Routes the event on the main thread
        /// </summary>
        /// <param name="type">The error type</param>
        void ApplicationError(ApplicationErrorType type = ApplicationErrorType.none, bool alert = true);

        /// <summary>
        /// Flag that determines whether settings are enabled/disabled
        /// </summary>
        bool IsSettingsEnabled { get; set; }
    }
}
