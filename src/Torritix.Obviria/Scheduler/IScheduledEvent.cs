using System;

namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// An event registered with the scheduler; which of the recurrence members are set depends on its recurrence type
    /// </summary>
    public interface IScheduledEvent : ICloneable
    {
        /// <summary>The application that registered the event</summary>
        string AppID { get; }

        /// <summary>The identifier of the event</summary>
        int EventID { get; }

        /// <summary>How the event recurs</summary>
        RecurrenceType RecurrenceType { get; }

        /// <summary>The time of day the event occurs at</summary>
        TimeSpan TimeOfDay { get; }

        /// <summary>The exact time of a one-time event</summary>
        DateTime? ExactTime { get; }

        /// <summary>The number of days between occurrences of an every-number-of-days event</summary>
        int? DayInterval { get; }

        /// <summary>The day of the month of a monthly event</summary>
        int? Day { get; }

        /// <summary>The day of the week of a weekly event</summary>
        DayOfWeek? DayOfWeek { get; }

        /// <summary>When the event was registered</summary>
        DateTime CreatedTime { get; }

        /// <summary>When the event was last handled, if ever</summary>
        DateTime? LastTriggeredTime { get; }
    }
}
