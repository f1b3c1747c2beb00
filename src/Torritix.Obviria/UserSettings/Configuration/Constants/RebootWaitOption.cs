namespace Torritix.Obviria.UserSettings.Configuration.Constants
{
    /// <summary>
    /// The wait before an automatic restart, in minutes (<see cref="Settings.Schedule.RebootWait"/>).
    /// </summary>
    public enum RebootWaitOption
    {
        /// <summary>Restart without the user's choice of a delay.</summary>
        Immediate = 0,

        /// <summary>Five minutes.</summary>
        Five = 5,

        /// <summary>Fifteen minutes.</summary>
        Fifteen = 15,

        /// <summary>Thirty minutes.</summary>
        Thirty = 30,

        /// <summary>One hour.</summary>
        Sixty = 60,
    }
}
