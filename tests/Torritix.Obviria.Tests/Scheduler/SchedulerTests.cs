/*
 * Stores a one-time event and a weekly event in a scheduler on a temporary folder. A second
 * scheduler opened on that folder must find both with their fields, and once started must report
 * both as due on its first timer event. A theory checks FindNearestPreviousRecurrence for a weekly
 * Monday 9:30 event on either side of that time. Each test deletes its folder when done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Obviria.Scheduler;
using Xunit;

namespace Torritix.Obviria.Tests.Scheduler
{
    public class SchedulerTests
    {
        private static readonly TimeSpan NineThirty = new TimeSpan(9, 30, 0);

        [Fact]
        public void OneTimeAndWeeklyEventsAreStoredAndDueWhenTheTimerReportsThem()
        {
            string dataPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            DateTime eightDaysAgo = DateTime.Now.AddDays(-8);

            IScheduler scheduler = Torritix.Obviria.Scheduler.Scheduler.CreateScheduler(dataPath);
            IScheduledEvent oneTime = scheduler.RegisterOneTimeEvent("app", 1, DateTime.Now.AddHours(-1));
            scheduler.RegisterWeeklyEvent("app", 2, DayOfWeek.Monday, NineThirty);
            // A last trigger eight days back guarantees at least one Monday 9:30 between it and
            // now, so the weekly event is due whatever day the test runs.
            scheduler.UpdateLastTriggeredTime(2, eightDaysAgo);
            scheduler.Dispose();

            // A new scheduler over the same folder finds both as they were stored
            scheduler = Torritix.Obviria.Scheduler.Scheduler.CreateScheduler(dataPath);
            try
            {
                // Ordering by EventID puts the one-time event (1) first and the weekly event (2)
                // second, as the following asserts expect.
                List<IScheduledEvent> events = scheduler.GetEvents("app").OrderBy(e => e.EventID).ToList();
                Assert.Equal(new[] { RecurrenceType.OneTimeOnly, RecurrenceType.Weekly }, events.Select(e => e.RecurrenceType).ToArray());
                Assert.Equal(oneTime.ExactTime, events[0].ExactTime);
                Assert.Equal(DayOfWeek.Monday, events[1].DayOfWeek);
                Assert.Equal(NineThirty, events[1].TimeOfDay);
                Assert.Equal(eightDaysAgo, events[1].LastTriggeredTime);

                List<IScheduledEvent> reported = null;
                DateTime signalTime = DateTime.MinValue;
                var fired = new ManualResetEventSlim();
                // The handler records the reported events and the signal time, then releases the
                // wait below.
                scheduler.SchedulerTimerFired += (sender, e) =>
                {
                    reported = e.EventList.Value;
                    signalTime = e.SignalTime;
                    fired.Set();
                };

                Assert.True(scheduler.Start());
                Assert.True(fired.Wait(15000));

                // The one-time event was moved to a second after its registration, so it is due by the first tick;
                // the weekly one has had a Monday 9:30 since it was last handled
                IScheduledEvent reportedOneTime = reported.Single(e => e.EventID == 1);
                IScheduledEvent reportedWeekly = reported.Single(e => e.EventID == 2);
                Assert.True(reportedOneTime.ExactTime <= signalTime);
                // The weekly event is due when the latest Monday 9:30 before the signal time is
                // later than its last trigger.
                Assert.True(Torritix.Obviria.Scheduler.Scheduler.FindNearestPreviousRecurrence(reportedWeekly, signalTime) > reportedWeekly.LastTriggeredTime);
            }
            finally
            {
                scheduler.Dispose();
                Directory.Delete(dataPath, true);
            }
        }

        [Theory]
        [InlineData("2026-12-07 10:00", "2026-12-07 09:30")] // on the day, after the time: this week's
        [InlineData("2026-12-06 23:00", "2026-11-30 09:30")] // the day before (Sunday): last week's
        public void AWeeklyEventIsDueAtItsLastDayOfWeekAndTime(string now, string due)
        {
            string dataPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            IScheduler scheduler = Torritix.Obviria.Scheduler.Scheduler.CreateScheduler(dataPath);
            try
            {
                IScheduledEvent weekly = scheduler.RegisterWeeklyEvent("app", 3, DayOfWeek.Monday, NineThirty);

                // Traced: at 10:00 on a Monday the result is 9:30 that same Monday; at 23:00 on
                // the Sunday before, the latest Monday lies six days earlier, so the result is
                // 9:30 on that earlier Monday.
                Assert.Equal(DateTime.Parse(due), Torritix.Obviria.Scheduler.Scheduler.FindNearestPreviousRecurrence(weekly, DateTime.Parse(now)));
            }
            finally
            {
                scheduler.Dispose();
                Directory.Delete(dataPath, true);
            }
        }
    }
}
