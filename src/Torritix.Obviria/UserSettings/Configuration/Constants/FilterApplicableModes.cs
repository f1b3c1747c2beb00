namespace Torritix.Obviria.UserSettings.Configuration.Constants
{
    /// <summary>
    /// Which updates are shown (<see cref="Settings.UpdateFilter.FilterApplicableMode"/>).
    /// </summary>
    public enum FilterApplicableModes
    {
        /// <summary>The updates applicable to the system.</summary>
        FilterApplicable,

        /// <summary>Only the updates of components found in the system's inventory.</summary>
        Inclusive,
    }
}
