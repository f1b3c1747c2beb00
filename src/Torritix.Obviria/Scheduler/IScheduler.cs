using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// Keeps timed events for applications and signals its subscribers every minute with the list of events,
    /// so that they can handle the ones that are due
    /// </summary>
    public interface IScheduler : IDisposable
    {
        /// <summary>
        /// Raised on each tick of the scheduling timer
        /// </summary>
        event EventHandler<SchedulerTimerEventArgs> SchedulerTimerFired;

        /// <summary>
        /// Starts the scheduling timer
        /// </summary>
        /// <returns>false when it already runs or could not start</returns>
        bool Start();

        /// <summary>
        /// The events of an application
        /// </summary>
        IReadOnlyList<IScheduledEvent> GetEvents(String appID);

        /// <summary>
        /// The application of each event
        /// </summary>
        List<String> GetEventsAppIdList();

        /// <summary>
        /// Registers (or replaces) an event that occurs once, at the given time but not before a second from now
        /// </summary>
        IScheduledEvent RegisterOneTimeEvent(String appID, int eventID, DateTime time);

        /// <summary>
        /// Registers (or replaces) an event that occurs every given number of days at the given time of day
        /// </summary>
        IScheduledEvent RegisterEveryNumberOfDaysEvent(String appID, int eventID, int dayInterval, TimeSpan time);

        /// <summary>
        /// Registers (or replaces) an event that occurs on the given day of each month at the given time of day
        /// </summary>
        IScheduledEvent RegisterMonthlyEvent(String appID, int eventID, int day, TimeSpan time);

        /// <summary>
        /// Registers (or replaces) an event that occurs on the given day of each week at the given time of day
        /// </summary>
        IScheduledEvent RegisterWeeklyEvent(String appID, int eventID, DayOfWeek dayOfWeek, TimeSpan time);

        /// <summary>
        /// Removes an event
        /// </summary>
        /// <returns>true when the event was removed and the change stored</returns>
        Boolean DeregisterEvent(String appID, int eventID);

        /// <summary>
        /// Records and stores when an event was handled
        /// </summary>
        void UpdateLastTriggeredTime(int eventId, DateTime triggeredTime);
    }
}
