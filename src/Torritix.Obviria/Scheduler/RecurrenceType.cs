namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// How a scheduled event recurs
    /// </summary>
    public enum RecurrenceType
    {
        /// <summary>Once, at its exact time</summary>
        OneTimeOnly,

        /// <summary>Every given number of days, counted from its creation, at its time of day</summary>
        EveryNumberOfDays,

        /// <summary>Once a month, on its day of the month (the last day in shorter months), at its time of day</summary>
        Monthly,

        /// <summary>Once a week, on its day of the week, at its time of day</summary>
        Weekly
    }
}
