/*
 * Declares a delegate for single-instance events and an enumeration of startup outcomes with fixed
 * values 0 to 5.
 */
using System.Windows;
using System.ServiceModel;
using System.Net.Sockets;
using Torritix.Obviria.Logger;

namespace Torritix.App.Core.Utilities
{
    public delegate void SingleInstanceEventHandler(object sender, SingleInstanceEventArgs e);

    /// <summary>
    /// Results of the single instance startup.
    /// </summary>
    public enum StartupResult
    {
        /// <summary>
        /// Explicit values keep each outcome's number fixed even if members are reordered.
        /// </summary>
        ContinueStartup = 0,
        BreakStartup = 1,
        FirstInstanceActivated = 2,
        FirstInstanceMismatch = 3,
        FailedActivateFirstInstance = 4,
        BecameFirstInstance = 5,
    }
}
