namespace Torritix.Obviria.UserSettings.Configuration.Constants
{
    /// <summary>
    /// How often the automatic update runs (<see cref="Settings.Schedule.ScheduleMode"/>).
    /// </summary>
    public enum ScheduleModeOption
    {
        /// <summary>The service decides when to check (every few days).</summary>
        Auto,

        /// <summary>Every week on <see cref="Settings.Schedule.DayOfWeek"/>.</summary>
        Weekly,

        /// <summary>Every month on <see cref="Settings.Schedule.DayOfMonth"/>.</summary>
        Monthly,

        /// <summary>Only when the user starts it.</summary>
        ManualUpdates,
    }
}
