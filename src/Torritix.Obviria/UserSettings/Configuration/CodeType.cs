namespace Torritix.Obviria.UserSettings.Configuration
{
    /// <summary>
    /// How a notification launches the client application (<see cref="Settings.ApplicationLaunchCode"/>).
    /// </summary>
    public enum CodeType
    {
        /// <summary>Start the packaged application by its executable name.</summary>
        EXECUTABLE,

        /// <summary>Jump to the executable in <see cref="Settings.ApplicationLaunchPath"/>.</summary>
        JUMP,
    }
}
