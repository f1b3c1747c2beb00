using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Settings = Torritix.Obviria.UserSettings.Configuration.Settings;
using WmiOperatingSystem = Torritix.Obviria.FrameworkCore.WMI.OperatingSystem;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The service's automatic update. It owns the <see cref="Scheduler.Scheduler"/>, keeps the one event that
    /// <see cref="Settings.Schedule"/> describes registered (re-registered at each scheduler tick when the schedule
    /// settings changed), and when the event falls due runs the scheduled action through <see cref="IUpdate"/>:
    /// a scan, then per <see cref="Settings.Schedule.AutomationMode"/> a download, or an apply followed, when an
    /// update needs it, by a reboot after <see cref="Settings.Schedule.RebootWait"/> minutes. Every operation is
    /// started with IS_SCHEDULED_ACTION, and the scheduled-action state is set while the action runs.
    /// </summary>
    public sealed class UpdateScheduler : IDisposable
    {
        /// <summary>The application ID of the scheduler event.</summary>
        public const string SCHEDULER_APP_ID = "UpdateService";

        /// <summary>The ID of the scheduled update event.</summary>
        public const int SCHEDULED_UPDATE_EVENT_ID = 1;

        /// <summary>The name the scheduled action runs under.</summary>
        public const string SCHEDULED_ACTION_APPLICATION_NAME = "UpdateScheduler";

        /// <summary>The days between two automatic updates of the "Auto" schedule.</summary>
        private const int AUTO_SCHEDULE_DAY_INTERVAL = 3;

        /// <summary>
        /// This is the extendedParameters key that marks an operation as scheduled.
        /// </summary>
        private const string IS_SCHEDULED_ACTION = "IS_SCHEDULED_ACTION";

        private static readonly TimeSpan OperationPollInterval = TimeSpan.FromSeconds(1);

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(UpdateScheduler));

        private readonly IUpdate _Update;

        private readonly IScheduler _Scheduler;

        private Timer _RebootTimer;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateScheduler"/> class: creates the scheduler on the service's
        /// data folder, registers the schedule of the settings and starts the scheduler.
        /// </summary>
        /// <param name="update">The update service the scheduled action runs through.</param>
        public UpdateScheduler(IUpdate update)
        {
            _Update = update;
            _Scheduler = Torritix.Obviria.Scheduler.Scheduler.CreateScheduler(FilePathUtility.UpdateServiceFullPath);
            // The event is registered before the scheduler starts, so the first tick already finds
            // it.
            RegisterScheduledEvent();
            // The handler is subscribed before Start so that no tick is missed.
            _Scheduler.SchedulerTimerFired += Scheduler_SchedulerTimerFired;
            _Scheduler.Start();
        }

        #endregion Constructor

        #region Schedule

        /// <summary>
        /// Registers the event that <see cref="Settings.Schedule"/> describes, unless the registered one matches it
        /// already (a registration would reset its last trigger); removes it for manual updates.
        /// </summary>
        private void RegisterScheduledEvent()
        {
            var mode = (ScheduleModeOption)Settings.Schedule.ScheduleMode;
            var time = (DateTime)Settings.Schedule.Time;
            // Only the time of day counts. The date and any fraction of a second are dropped, e.g.
            // 02:30:15.7 gives 02:30:15.
            var timeOfDay = new TimeSpan(time.Hour, time.Minute, time.Second);
            var dayOfWeek = (DayOfWeek)Settings.Schedule.DayOfWeek;
            int dayOfMonth;
            // A day that is not a number or lies outside 1..31 falls back to the 1st.
            if (!int.TryParse((string)Settings.Schedule.DayOfMonth, out dayOfMonth) || dayOfMonth < 1 || dayOfMonth > 31)
            {
                dayOfMonth = 1;
            }

            IScheduledEvent registered = _Scheduler.GetEvents(SCHEDULER_APP_ID).FirstOrDefault(item => item.EventID == SCHEDULED_UPDATE_EVENT_ID);
            switch (mode)
            {
                case ScheduleModeOption.ManualUpdates:
                    if (registered != null)
                    {
                        _Scheduler.DeregisterEvent(SCHEDULER_APP_ID, SCHEDULED_UPDATE_EVENT_ID);
                        _Logger.Info("Scheduled update removed: manual updates only");
                    }

                    return;

                case ScheduleModeOption.Weekly:
                    // Matches is false for a null event, so the || stops before
                    // registered.DayOfWeek is read. The same holds for the other modes.
                    if (!Matches(registered, RecurrenceType.Weekly, timeOfDay) || registered.DayOfWeek != dayOfWeek)
                    {
                        _Scheduler.RegisterWeeklyEvent(SCHEDULER_APP_ID, SCHEDULED_UPDATE_EVENT_ID, dayOfWeek, timeOfDay);
                        _Logger.Info($"Scheduled update registered: weekly on {dayOfWeek} at {timeOfDay}");
                    }

                    return;

                case ScheduleModeOption.Monthly:
                    if (!Matches(registered, RecurrenceType.Monthly, timeOfDay) || registered.Day != dayOfMonth)
                    {
                        _Scheduler.RegisterMonthlyEvent(SCHEDULER_APP_ID, SCHEDULED_UPDATE_EVENT_ID, dayOfMonth, timeOfDay);
                        _Logger.Info($"Scheduled update registered: monthly on day {dayOfMonth} at {timeOfDay}");
                    }

                    return;

                // This covers the Auto mode and any unknown mode value.
                default:
                    if (!Matches(registered, RecurrenceType.EveryNumberOfDays, timeOfDay) || registered.DayInterval != AUTO_SCHEDULE_DAY_INTERVAL)
                    {
                        _Scheduler.RegisterEveryNumberOfDaysEvent(SCHEDULER_APP_ID, SCHEDULED_UPDATE_EVENT_ID, AUTO_SCHEDULE_DAY_INTERVAL, timeOfDay);
                        _Logger.Info($"Scheduled update registered: every {AUTO_SCHEDULE_DAY_INTERVAL} days at {timeOfDay}");
                    }

                    return;
            }
        }

        private static bool Matches(IScheduledEvent registered, RecurrenceType recurrenceType, TimeSpan timeOfDay)
        {
            return registered != null && registered.RecurrenceType == recurrenceType && registered.TimeOfDay == timeOfDay;
        }

        private void Scheduler_SchedulerTimerFired(object sender, SchedulerTimerEventArgs e)
        {
            // A tick that came while the previous one still ran has no sender; the running one handles the schedule.
            if (sender == null)
            {
                return;
            }

            try
            {
                // This runs first so that settings changes are picked up and the event read below
                // is the current one. After a re-registration, CreatedTime is the baseline, so a
                // recurrence from before the change does not run.
                RegisterScheduledEvent();

                IScheduledEvent scheduledEvent = _Scheduler.GetEvents(SCHEDULER_APP_ID).FirstOrDefault(item => item.EventID == SCHEDULED_UPDATE_EVENT_ID);
                if (scheduledEvent == null)
                {
                    return;
                }

                DateTime dueTime = Torritix.Obviria.Scheduler.Scheduler.FindNearestPreviousRecurrence(scheduledEvent, e.SignalTime);
                // Skips when the latest recurrence at or before this tick was already handled or
                // came before the event was created. For example, with a weekly Monday 02:00 event
                // triggered on Monday at 02:00:05, a tick on Tuesday finds a due time of Monday
                // 02:00, which is earlier, so nothing runs.
                if (dueTime <= (scheduledEvent.LastTriggeredTime ?? scheduledEvent.CreatedTime))
                {
                    return;
                }

                // The trigger is marked before the action runs. A failing or lengthy action is
                // then not started again by later ticks before the next recurrence.
                _Scheduler.UpdateLastTriggeredTime(SCHEDULED_UPDATE_EVENT_ID, e.SignalTime);
                _Logger.Info($"The scheduled update due at {dueTime} starts");
                RunScheduledAction();
            }
            catch (Exception ex)
            {
                // The exception stays off the scheduler's timer thread. A failure before the
                // trigger is marked is retried at the next tick.
                _Logger.Error("The scheduled update failed", ex);
            }
        }

        #endregion Schedule

        #region Scheduled action

        private void RunScheduledAction()
        {
            var automationMode = (AutomationModes)Settings.Schedule.AutomationMode;
            var applicationInfo = new ApplicationInfo(
                SCHEDULED_ACTION_APPLICATION_NAME,
                typeof(UpdateScheduler).Assembly.GetName().Version.ToString(),
                (bool)Settings.General.UserConsent);
            var extendedParameters = new Dictionary<string, object> { { IS_SCHEDULED_ACTION, true } };

            _Update.SetScheduledActionState(true);
            try
            {
                var scanResult = RunOperation(
                    _Update.GetApplicableUpdatesData(applicationInfo, extendedParameters: extendedParameters)) as ApplicableUpdatesData;
                // A missing or mistyped scan result counts as no updates.
                List<TorritixUpdatePackageInfo> updates = scanResult?.PdkUpdates ?? new List<TorritixUpdatePackageInfo>();
                _Logger.Info($"Scheduled scan found {updates.Count} updates; automation mode {automationMode}");

                if (updates.Count == 0 || automationMode == AutomationModes.ScanAndNotify)
                {
                    return;
                }

                if (automationMode == AutomationModes.DownloadAndNotify)
                {
                    RunOperation(_Update.DownloadUpdates(applicationInfo, updates, extendedParameters: extendedParameters));
                    return;
                }

                // Any needed reboot comes from ScheduleReboot after the RebootWait delay, not from
                // the apply.
                var applyResult = RunOperation(
                    _Update.ApplyUpdates(applicationInfo, updates, rebootConsent: false, extendedParameters: extendedParameters)) as ApplyOperationResult;
                if (applyResult?.IsRebootRequired == true)
                {
                    ScheduleReboot();
                }
            }
            finally
            {
                // The state is cleared even when an operation throws.
                _Update.SetScheduledActionState(false);
            }
        }

        /// <summary>Waits for an operation of the update service to end and returns its result.</summary>
        private OperationResult RunOperation(Guid operationId)
        {
            OperationProgress progress;
            // The loop ends on any terminal state, or when the operation is unknown (null
            // progress). It blocks this tick for the whole operation.
            while ((progress = _Update.GetOperationProgress(operationId)) != null && !(progress.IsCompleted || progress.IsCanceled || progress.IsFaulted))
            {
                Thread.Sleep(OperationPollInterval);
            }

            return _Update.GetOperationResult(operationId);
        }

        /// <summary>Reboots the system after the scheduled reboot wait.</summary>
        private void ScheduleReboot()
        {
            // The numeric value of the RebootWait option is taken as minutes.
            var rebootWait = TimeSpan.FromMinutes((int)(RebootWaitOption)Settings.Schedule.RebootWait);
            _Logger.Info($"The scheduled update needs a reboot; the system reboots in {rebootWait.TotalMinutes} minutes");
            // Only one reboot stays pending. A later apply that needs a reboot restarts the wait.
            _RebootTimer?.Dispose();
            // This is a one-shot timer with no period.
            _RebootTimer = new Timer(
                _ =>
                {
                    // An exception escaping a thread-pool timer callback would end the process.
                    try
                    {
                        // A reboot is requested on every instance that WMI returns.
                        foreach (WmiOperatingSystem operatingSystem in WmiOperatingSystem.GetInstances().Cast<WmiOperatingSystem>())
                        {
                            _Logger.Info($"Scheduled reboot requested: {operatingSystem.Reboot()}");
                        }
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error("The scheduled reboot failed", ex);
                    }
                },
                null,
                rebootWait,
                Timeout.InfiniteTimeSpan);
        }

        #endregion Scheduled action

        #region IDisposable

        /// <summary>
        /// Stops the scheduler and a pending scheduled reboot.
        /// </summary>
        public void Dispose()
        {
            // The handler is detached first so that no further tick reaches it during disposal.
            _Scheduler.SchedulerTimerFired -= Scheduler_SchedulerTimerFired;
            _Scheduler.Dispose();
            _RebootTimer?.Dispose();
        }

        #endregion IDisposable
    }
}
