namespace Torritix.Obviria.UserSettings.Configuration.Constants
{
    /// <summary>
    /// What an automatic update does with the updates it finds (<see cref="Settings.Schedule.AutomationMode"/>).
    /// </summary>
    public enum AutomationModes
    {
        /// <summary>Scan and tell the user.</summary>
        ScanAndNotify,

        /// <summary>Download and tell the user.</summary>
        DownloadAndNotify,

        /// <summary>Download, install and tell the user.</summary>
        DownloadInstallAndNotify,
    }
}
