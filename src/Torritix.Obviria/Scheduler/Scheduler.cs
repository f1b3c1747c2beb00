/*
 * Keeps a list of scheduled events, persists it through an XML event store, and on a timer raises
 * SchedulerTimerFired with a snapshot of those events for subscribers to act on. A named mutex,
 * taken through EventLockManager, guards every change to the list. A separate monitor lock keeps
 * timer dispatches from overlapping. The register methods validate input, then create or overwrite
 * an event by ID and save the list; if the save fails, the list is rolled back to a cloned backup.
 * CreateScheduler must come before Start, which hooks store change notifications and starts the
 * timer. FindNearestPreviousRecurrence holds the shared date arithmetic for an event's latest
 * occurrence.
 */
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Torritix.Obviria.Scheduler
{
    #region Scheduler event argument

    /// <summary>
    /// Pairs a scheduled event with how long past its due time it was; the constructor is internal,
    /// so only this assembly creates one.
    /// </summary>
    public sealed class SchedulerEventArg
    {
        internal SchedulerEventArg(IScheduledEvent scheduledEvent, TimeSpan overDueTime)
        {
            ScheduledEvent = scheduledEvent;
            OverDueTime = overDueTime;
        }

        /// <summary>
        /// Triggered event
        /// </summary>
        public IScheduledEvent ScheduledEvent { get; private set; }

        /// <summary>
        /// The amount of time the event had missed
        /// </summary>
        public TimeSpan OverDueTime { get; private set; }
    }

    /// <summary>
    /// Payload of SchedulerTimerFired. On a normal tick it carries the scheduler's timer and the
    /// per-thread snapshot list; on a tick skipped because an earlier one was still running, both
    /// are null and only SignalTime is set.
    /// </summary>
    public sealed class SchedulerTimerEventArgs
    {
        internal SchedulerTimerEventArgs(Timer schedulingTimer, ThreadLocal<List<IScheduledEvent>> eventList, DateTime signalTime)
        {
            SchedulingTimer = schedulingTimer;
            EventList = eventList;
            SignalTime = signalTime;
        }

        public Timer SchedulingTimer { get; private set; }
        /// <summary>
        /// The ThreadLocal's Value is assigned on the timer thread just before the event is raised,
        /// so a handler must read Value on that same thread to see the snapshot.
        /// </summary>
        public ThreadLocal<List<IScheduledEvent>> EventList { get; private set; }
        public DateTime SignalTime { get; private set; }
    }

    #endregion

    #region Scheduled event

    /// <summary>
    /// In-memory form of one scheduled event. RecurrenceType decides which of ExactTime,
    /// DayInterval, Day and DayOfWeek is used, and RegisterEvent leaves the others null. The
    /// scheduler clones these objects for backups, tick snapshots and return values, so callers
    /// work on copies.
    /// </summary>
    public class ScheduledEvent : IScheduledEvent, ICloneable
    {
        /// <summary>
        /// Backing time for recurring events only; one-time events keep their time of day inside
        /// ExactTime.
        /// </summary>
        TimeSpan _timeOfDay = TimeSpan.Zero;

        public string AppID { get; set; }
        public int EventID { get; set; }
        public RecurrenceType RecurrenceType { get; set; }

        public TimeSpan TimeOfDay
        {
            get
            {
                // For OneTimeOnly, ExactTime must have a value, otherwise reading .Value throws
                // InvalidOperationException.
                return (RecurrenceType == RecurrenceType.OneTimeOnly) ? ExactTime.Value.TimeOfDay : _timeOfDay;
            }

            // The setter chooses its target from RecurrenceType at the moment it runs, so
            // RecurrenceType (and ExactTime for one-time events) must be assigned first.
            internal set
            {
                if (RecurrenceType == RecurrenceType.OneTimeOnly)
                {
                    // Rebuilds ExactTime from its own date plus the new hours, minutes and
                    // seconds. Milliseconds and any whole-day part of value are dropped, so
                    // 1.02:30:15.500 becomes 02:30:15 on the same date.
                    ExactTime = new DateTime(
                        ExactTime.Value.Year,
                        ExactTime.Value.Month,
                        ExactTime.Value.Day,
                        value.Hours,
                        value.Minutes,
                        value.Seconds
                        );
                }
                else _timeOfDay = value;
            }
        }

        #region FOR ONE-TIME EVENT

        public DateTime? ExactTime { get; set; }

        #endregion

        #region FOR DAILY-EVENT

        public int? DayInterval { get; set; }

        #endregion

        #region FOR MONTHLY-EVENT

        public int? Day { get; set; }

        #endregion

        #region FOR WEEKLY-EVENT

        public DayOfWeek? DayOfWeek { get; set; }

        #endregion

        #region RUNTIME DATA

        /// <summary>
        /// Anchor for every-N-days counting, and the fallback last trigger time, in
        /// FindNearestPreviousRecurrence.
        /// </summary>
        public DateTime CreatedTime { get; set; }
        public DateTime? LastTriggeredTime { get; set; }

        #endregion

        #region Constructor

        internal ScheduledEvent()
        {
            // Set before TimeOfDay below so that its setter writes _timeOfDay; with OneTimeOnly it
            // would read ExactTime while still null and throw.
            RecurrenceType = RecurrenceType.EveryNumberOfDays;

            #region INITIALIZE PROPERTIES TO VIOLATE IN ORDER TO COMPLY WITH CODE ANALYSIS STANDARD

            AppID = string.Empty;
            EventID = 0;
            CreatedTime = new DateTime();
            TimeOfDay = new TimeSpan();
            Day = null;
            DayInterval = null;
            DayOfWeek = null;
            ExactTime = null;
            LastTriggeredTime = null;

            #endregion
        }

        #endregion

        #region IClonable Members

        public object Clone()
        {
            // Shallow copy; every field is a value type, a nullable or a string, so the copy
            // shares no mutable state with its source.
            return MemberwiseClone();
        }

        #endregion
    }

    #endregion

    #region Scheduler

    public class Scheduler : IScheduler, IDisposable
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Scheduler));

        #region EventLockManager

        /// <summary>
        /// Scoped ownership of the named mutex. The constructor waits up to MUTEX_TIMEOUT and
        /// throws TimeoutException if it cannot get the mutex, and Dispose releases it, so each use
        /// sits in a using block. A thread that already owns a Mutex can take it again, which lets
        /// Start and _eventStore_DataModified call ReportEvents while holding it.
        /// </summary>
        internal class EventLockManager : IDisposable
        {
            private Mutex _acquiredEventsLock;

            public EventLockManager(Mutex eventsLock)
            {
                try
                {
                    // WaitOne takes milliseconds; 15000 ms shows as 15 seconds in the message.
                    if (eventsLock.WaitOne(Scheduler.MUTEX_TIMEOUT))
                    {
                        _acquiredEventsLock = eventsLock;
                    }
                    else
                    {
                        throw new TimeoutException(String.Format("Unable to obtain schedule events mutex within {0} seconds", MUTEX_TIMEOUT / 1000));
                    }
                }
                catch (AbandonedMutexException)
                {
                    // An AbandonedMutexException still gives this thread ownership, so the mutex
                    // is kept for release like a normal acquisition.
                    _acquiredEventsLock = eventsLock;
                }
            }

            public void Dispose()
            {
                _acquiredEventsLock.ReleaseMutex();
            }
        }
        #endregion EventLockManager

        /// <summary>
        /// Steady tick period of 60 seconds; the first tick fires after INITIAL_TIMER_INTERVAL, and
        /// Timer_Elapsed then switches to this value.
        /// </summary>
        private const int TIMER_INTERVAL = 60 * 1000;
        private const int INITIAL_TIMER_INTERVAL = 5000;

        /// <summary>
        /// RegisterOneTimeEvent moves any earlier requested time to at least this many seconds from
        /// now.
        /// </summary>
        private const int MINIMUM_DELAY = 1; // seconds

        /// <summary>
        /// Short interval used by TriggerTimerNow and by a pending trigger, so a changed store is
        /// acted on within 5 seconds instead of at the next minute.
        /// </summary>
        private const int TIMER_DELAY_AFTER_FILE_MODIFICATION = 5 * 1000; // after changing file

        /// <summary>
        /// Named so that processes opening the same name share one lock over the event data.
        /// </summary>
        public const string MUTEX_NAME = "59CC35C7-CC00-4856-A425-4D98F8C8E8C2";
        public const int MUTEX_TIMEOUT = 15 * 1000; // wait fifteen seconds for lock

        /// <summary>
        /// How long a tick waits for the previous tick's handlers before giving up and raising a
        /// skipped-tick event.
        /// </summary>
        private const int TIMER_OVERRUN_INTERVAL = 30 * 1000;  // wait thirty seconds before skipping scheduling check in case of timer overrun
        /// <summary>
        /// Held for the whole SchedulerTimerFired dispatch; TriggerTimerNow probes it to tell
        /// whether handlers are running.
        /// </summary>
        private readonly object _timerEventLock = new object();

        /// <summary>
        /// Static, so Start on any instance sees an already running timer and refuses to start
        /// again; Dispose resets it to null.
        /// </summary>
        private static Timer _timer = null;
        /// <summary>
        /// Set by TriggerTimerNow when handlers are busy; Timer_Elapsed consumes it after the
        /// dispatch.
        /// </summary>
        private bool _PendingTrigger = false;

        /// <summary>
        /// Live event list; every change to it is made while holding _eventsLock.
        /// </summary>
        private List<IScheduledEvent> _scheduledEvents = null;
        private ThreadLocal<List<IScheduledEvent>> _threadSafeEventList = null;
        /// <summary>
        /// Clones of the last list that was loaded or saved successfully; UpdateEventStore restores
        /// from it when a save throws.
        /// </summary>
        private List<IScheduledEvent> _scheduledEventsBackup = null; // backup for rollingback to previous set of event

        private IEventStore _eventStore = null;

        // Replacement lock for lock(this).
        private Mutex _eventsLock = null;

        public event EventHandler<SchedulerTimerEventArgs> SchedulerTimerFired;

        /// <summary>
        /// Single instance built by CreateScheduler and cleared by Dispose.
        /// </summary>
        private static Scheduler _SchedulerInstance = null;

        private Scheduler(String data_path)
        {
            // Create security rules for the events lock mutex so that it will be accessible to admins that want to uninstall us (ProcessSchedulerMgr stops service before uninstall)
            MutexSecurity mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), MutexRights.FullControl, AccessControlType.Allow));

            bool new_mutex = false;
            // Not initially owned: ownership is taken only through EventLockManager, as on the
            // next line.
            _eventsLock = new Mutex(false, MUTEX_NAME, out new_mutex, mutexSecurity);
            using (EventLockManager lockManager = new EventLockManager(_eventsLock))
            {
                _scheduledEvents = new List<IScheduledEvent>();

                _eventStore = new EventStoreXml(data_path);
                // LoadOrCreate receives the empty list just created, and its return value replaces
                // it.
                _scheduledEvents = _eventStore.LoadOrCreate(_scheduledEvents);

                // A backup taken right after loading lets a failing first save roll back to the
                // loaded list.
                _scheduledEventsBackup = _scheduledEvents.ConvertAll(o => (IScheduledEvent)o.Clone());
            }
        }

        /// <summary>
        /// Builds the single instance lazily; later calls return it and ignore data_path. A
        /// constructor failure is logged and rethrown, and the instance stays null so a later call
        /// can retry.
        /// </summary>
        public static IScheduler CreateScheduler(String data_path)
        {
            if (_SchedulerInstance == null)
            {
                try
                {
                    _SchedulerInstance = new Scheduler(data_path);
                }
                catch (Exception exception)
                {
                    _Logger.Debug(exception.Message, exception);
                    throw;
                }
            }

            return _SchedulerInstance;
        }

        public static bool MoveDataFromOldLocation(String oldPath, String newPath)
        {
            return EventStoreXml.MoveDataFromOldLocation(oldPath, newPath);
        }

        /// <summary>
        /// Returns true only on the call that actually starts the timer. It returns false if the
        /// timer is already running or if a step inside the try throws (that exception is logged).
        /// Order: log events, attach the change handler, enable the file watcher, then start the
        /// timer with a 5-second first delay.
        /// </summary>
        public bool Start()
        {
            using (EventLockManager lockManager = new EventLockManager(_eventsLock))
            {
                try
                {
                    if (_timer == null)
                    {
                        ReportEvents();

                        // Removing before adding leaves exactly one subscription, even if Start
                        // runs again after a failed attempt.
                        _eventStore.DataModified -= _eventStore_DataModified;
                        _eventStore.DataModified += _eventStore_DataModified;
                        _eventStore.SetFileWatcher();

                        // Created before the timer so the first Elapsed has somewhere to store its
                        // snapshot.
                        _threadSafeEventList = new ThreadLocal<List<IScheduledEvent>>();

                        _timer = new Timer(INITIAL_TIMER_INTERVAL); // set 5 seconds for initial load up
                        _timer.Elapsed += Timer_Elapsed;
                        _timer.Start();

                        _Logger.Debug("Scheduler started.");

                        return true;
                    }
                    else
                    {
                        _Logger.Error("Scheduler is already running.");
                    }
                }
                catch (Exception exception)
                {
                    _Logger.Debug(exception.Message, exception);
                }
            }

            return false;
        }

        /// <summary>
        /// Runs when the event store reports a change. Under the lock it reloads the list,
        /// refreshes the backup and logs the events; TriggerTimerNow is then called after the lock
        /// is released.
        /// </summary>
        void _eventStore_DataModified(object sender, EventArgs e)
        {
            using (EventLockManager lockManager = new EventLockManager(_eventsLock))
            {
                _scheduledEvents = _eventStore.LoadOrCreate(_scheduledEvents);
                _scheduledEventsBackup = _scheduledEvents.ConvertAll(o => (IScheduledEvent)o.Clone());

                ReportEvents();
            }

            TriggerTimerNow();
        }

        /// <summary>
        /// Returns a new read-only list of the events whose AppID equals appID by ordinal
        /// comparison. The list is new, but its items are the scheduler's own objects, not clones.
        /// Returns null if taking the lock or filtering throws.
        /// </summary>
        public IReadOnlyList<IScheduledEvent> GetEvents(String appID)
        {
            if (String.IsNullOrEmpty(appID)) throw new ArgumentException("Invalid value.", "appID");

            try
            {
                using (EventLockManager lockManager = new EventLockManager(_eventsLock))
                {
                    IEnumerable<IScheduledEvent> events = _scheduledEvents.Where(o => { return o.AppID.Equals(appID); });

                    List<IScheduledEvent> listEvents = new List<IScheduledEvent>();
                    foreach (IScheduledEvent i in events)
                        listEvents.Add(i);

                    return listEvents.AsReadOnly();
                }
            }
            catch (Exception exception)
            {
                _Logger.Debug(exception.Message, exception);
            }

            return null;
        }

        #region Event registration

        public IScheduledEvent RegisterOneTimeEvent(String appID, int eventID, DateTime time)
        {
            // Example: a time 10 seconds in the past becomes now plus 1 second, so a one-time
            // event is not stored with a time before registration.
            DateTime earliestTime = DateTime.Now + TimeSpan.FromSeconds(MINIMUM_DELAY);
            if (time < earliestTime)
                time = earliestTime;

            // The clamped time goes into ExactTime and, through the TimeOfDay setter, back into
            // ExactTime with its milliseconds dropped.
            return RegisterEvent(
                appID,
                eventID,
                RecurrenceType.OneTimeOnly,
                time,
                null,
                null,
                null,
                time.TimeOfDay
                );
        }

        public IScheduledEvent RegisterEveryNumberOfDaysEvent(String appID, int eventID, int dayInterval, TimeSpan time)
        {
            // FindNearestPreviousRecurrence uses dayInterval as a modulus and as a day step, so
            // zero or less is rejected.
            if (dayInterval <= 0) throw new ArgumentException("Invalid value.", "dayInterval");

            return RegisterEvent(
                appID,
                eventID,
                RecurrenceType.EveryNumberOfDays,
                null,
                dayInterval,
                null,
                null,
                time
                );
        }

        public IScheduledEvent RegisterMonthlyEvent(String appID, int eventID, int day, TimeSpan time)
        {
            // Days 29 to 31 are accepted for every month; FindNearestPreviousRecurrence clamps
            // them to the last day of shorter months.
            if (day <= 0 || day > 31) throw new ArgumentException("Invalid day range.", "day");

            return RegisterEvent(
                appID,
                eventID,
                RecurrenceType.Monthly,
                null,
                null,
                day,
                null,
                time
                );
        }

        public IScheduledEvent RegisterWeeklyEvent(String appID, int eventID, DayOfWeek dayOfWeek, TimeSpan time)
        {
            return RegisterEvent(
                appID,
                eventID,
                RecurrenceType.Weekly,
                null,
                null,
                null,
                dayOfWeek,
                time
                );
        }

        /// <summary>
        /// Removes the first matching event and saves. Returns true only when an event was found
        /// and the save succeeded. Returns false when nothing matched, when the lock timed out or
        /// when saving failed. The argument checks throw before the try.
        /// </summary>
        public Boolean DeregisterEvent(String appID, int eventID)
        {
            if (String.IsNullOrEmpty(appID)) throw new ArgumentException("Invalid value.", "appID");
            if (eventID <= 0) throw new ArgumentException("Invalid value.", "eventID");

            try
            {
                using (EventLockManager lockManager = new EventLockManager(_eventsLock))
                {
                    IScheduledEvent @event = _scheduledEvents.FirstOrDefault(o => { return o.EventID == eventID; });

                    if (@event != null)
                    {
                        _Logger.Debug(String.Format("De-register event: appID [{0}], eventID [{1}], type [{2}]", appID, eventID, @event.RecurrenceType));

                        _scheduledEvents.Remove(@event);
                        // On a failed save UpdateEventStore restores the list from the backup,
                        // which undoes the removal.
                        return UpdateEventStore();
                    }
                }
            }
            catch (Exception exception)
            {
                _Logger.Debug(exception.Message, exception);
            }

            return false;
        }

        #endregion

        #region Event management

        /// <summary>
        /// Clears the singleton first so CreateScheduler can build a fresh instance. Resetting the
        /// static timer to null lets Start run again on that new instance; the timer is stopped
        /// before the store and mutex are disposed.
        /// </summary>
        public void Dispose()
        {
            _SchedulerInstance = null;

            _timer?.Stop();

            _eventStore?.Dispose();

            _timer?.Dispose();
            _timer = null;

            _threadSafeEventList?.Dispose();

            _eventsLock?.Dispose();

            _Logger.Debug("Scheduler disposed");
        }

        /// <summary>
        /// Shared body of the Register methods. Under the lock it validates the IDs, then either
        /// updates the event already holding eventID or appends a new one, and saves. Returns a
        /// clone of the saved event, or null if the save fails or anything in the try throws.
        /// </summary>
        private IScheduledEvent RegisterEvent(string appID, int eventID, RecurrenceType type, DateTime? exactTime, int? dayInterval, int? day, DayOfWeek? dayOfWeek, TimeSpan timeOfDay)
        {
            using (EventLockManager lockManager = new EventLockManager(_eventsLock))
            {
                // These throws happen inside the using block, so the mutex is still released.
                if (String.IsNullOrEmpty(appID)) throw new ArgumentException("Invalid value.", "appID");
                if (eventID <= 0) throw new ArgumentException("Invalid value.", "eventID");

                try
                {
                    DateTime now = DateTime.Now;
                    _Logger.Debug(String.Format("Register event: appID [{0}] eventID [{1}] type [{2}] dayInterval [{3}] day [{4}] dayOfWeek [{5}] time [{6}]", appID, eventID, type, dayInterval, day, dayOfWeek, timeOfDay));

                    // An existing event with this ID is updated in place and keeps its position in
                    // the list; the cast expects list entries to be ScheduledEvent.
                    ScheduledEvent evt = (ScheduledEvent)FindExistingEvent(eventID);
                    if (evt != null)
                    {
                        // Let's just say that this event exists and use this as the new result
                        evt.AppID = appID;
                        evt.ExactTime = exactTime;

                        evt.RecurrenceType = type;

                        evt.DayOfWeek = dayOfWeek;
                        evt.DayInterval = dayInterval;
                        evt.Day = day;

                        // Must come after the ExactTime and RecurrenceType assignments, because
                        // the setter picks its target from RecurrenceType and, for one-time
                        // events, rebuilds ExactTime.
                        evt.TimeOfDay = timeOfDay;

                        // Resetting CreatedTime and clearing LastTriggeredTime restarts the
                        // schedule, since FindNearestPreviousRecurrence counts every-N-days events
                        // from CreatedTime's date and uses it when no trigger is recorded.
                        evt.CreatedTime = now;
                        evt.LastTriggeredTime = null;
                    }
                    else
                    {
                        // An object initializer assigns in written order, so TimeOfDay again
                        // follows RecurrenceType and ExactTime.
                        evt = new ScheduledEvent()
                        {
                            AppID = appID,
                            ExactTime = exactTime,

                            RecurrenceType = type,

                            DayInterval = dayInterval,
                            Day = day,
                            DayOfWeek = dayOfWeek,

                            EventID = eventID,

                            TimeOfDay = timeOfDay,

                            CreatedTime = now,
                            LastTriggeredTime = null
                        };
                        _scheduledEvents.Add(evt);
                    }

                    // update event store
                    if (UpdateEventStore())
                        return (IScheduledEvent)evt.Clone();
                }
                catch (Exception exception)
                {
                    _Logger.Debug(exception.Message, exception);
                }
            }

            return null;
        }

        /// <summary>
        /// Saves the live list; callers hold _eventsLock. On success the backup becomes clones of
        /// the list; on failure the list is replaced by clones of the backup. Either way, the list
        /// ends up matching the last good state. Returns whether the save succeeded.
        /// </summary>
        private bool UpdateEventStore()
        {
            bool ret = false;

            try
            {
                _eventStore.Save(_scheduledEvents);
                _scheduledEventsBackup = _scheduledEvents.ConvertAll(o => (IScheduledEvent)o.Clone());

                ret = true;
            }
            catch (Exception exception)
            {
                // Clones instead of reusing the backup objects, so the backup stays untouched for
                // any later rollback.
                _scheduledEvents = _scheduledEventsBackup.ConvertAll(o => (IScheduledEvent)o.Clone());
                _Logger.Debug(exception.Message, exception);
            }

            return ret;
        }

        /// <summary>
        /// Returns the first event with eventID, or null; an exception is logged and also gives
        /// null.
        /// </summary>
        private IScheduledEvent FindExistingEvent(int eventID)
        {
            try
            {
                return _scheduledEvents.FirstOrDefault(o => { return o.EventID == eventID; });
            }
            catch (Exception exception)
            {
                _Logger.Debug(exception.Message, exception);
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Update the last triggered time of the specific event and update the event store
        /// </summary>
        /// <param name="eventId">Captured event ID</param>
        /// <param name="triggeredTime">Time of the event being capture</param>
        public void UpdateLastTriggeredTime(int eventId, DateTime triggeredTime)
        {
            // Saves once for each matching event; nothing is saved when no event has eventId.
            using (EventLockManager lockManager = new EventLockManager(_eventsLock))
            {
                foreach (IScheduledEvent evt in _scheduledEvents)
                {
                    ScheduledEvent scheduledEvent = evt as ScheduledEvent;
                    if (scheduledEvent.EventID == eventId)
                    {
                        scheduledEvent.LastTriggeredTime = triggeredTime;
                        UpdateEventStore();
                    }
                }
            }
        }

        #region Timer management
        // called by the system timer
        private void Timer_Elapsed(Object sender, ElapsedEventArgs timerEventArg)
        {
            // Snapshot is built under the mutex. Each event is cloned, so handlers work on copies,
            // and the copy goes into the ThreadLocal slot of this pool thread, replacing any
            // snapshot that thread stored on an earlier tick.
            using (EventLockManager lockManager = new EventLockManager(_eventsLock))
            {
                // After the first 5-second tick this sets the regular 60-second period; setting
                // Interval on a running System.Timers.Timer restarts its countdown.
                _timer.Interval = TIMER_INTERVAL;

                List<IScheduledEvent> eventList = new List<IScheduledEvent>(_scheduledEvents.Count);
                foreach (IScheduledEvent evt in _scheduledEvents)
                {
                    eventList.Add(evt.Clone() as IScheduledEvent);
                }
                _threadSafeEventList.Value = eventList;
            }

            // The mutex is released before dispatch, so registrations and store reloads can
            // proceed while handlers run.
            bool acquiredEventTimerLock = false;

            try
            {
                // System.Timers.Timer can raise Elapsed on another thread while a previous handler
                // is still running; this waits up to 30 seconds for that handler to finish.
                Monitor.TryEnter(_timerEventLock, TIMER_OVERRUN_INTERVAL, ref acquiredEventTimerLock);
                if (!acquiredEventTimerLock)
                {
                    _Logger.Debug(String.Format("Scheduling timer triggered at {0} was skipped because there was still a timer event processing", timerEventArg.SignalTime));

                    // A skipped tick is still reported, with null sender, timer and list, so
                    // subscribers can tell it happened.
                    SchedulerTimerEventArgs schedulerTimerEventArg = new SchedulerTimerEventArgs(null, null, timerEventArg.SignalTime);
                    this.SchedulerTimerFired?.Invoke(null, schedulerTimerEventArg);
                }
                else
                {
                    SchedulerTimerEventArgs schedulerTimerEventArg = new SchedulerTimerEventArgs(_timer, _threadSafeEventList, timerEventArg.SignalTime);
                    this.SchedulerTimerFired?.Invoke(this, schedulerTimerEventArg);

                    // A store change arrived while handlers ran, so the next tick is pulled in to
                    // 5 seconds to process the reloaded list.
                    if (_PendingTrigger)
                    {
                        _Logger.Debug(String.Format("There is a pending trigger. Set timer interval to trigger in {0} mS", TIMER_DELAY_AFTER_FILE_MODIFICATION));
                        _timer.Interval = TIMER_DELAY_AFTER_FILE_MODIFICATION; // trigger again shortly to handle the pending change
                        _PendingTrigger = false;
                    }
                }
            }
            catch (Exception exception)
            {
                _Logger.Error(exception.Message, exception);
            }
            finally
            {
                if (acquiredEventTimerLock)
                {
                    Monitor.Exit(_timerEventLock);
                }
            }
        }

        /// <summary>
        /// Brings the next tick forward to 5 seconds. A zero-wait TryEnter on the dispatch lock
        /// decides which path runs, so this call never blocks on running handlers.
        /// </summary>
        void TriggerTimerNow()
        {
            // If timer thread has already read all event from file and gone into idle state, trigger it now
            if (_timer == null) return;

            bool acquiredEventTimerLock = false;

            Monitor.TryEnter(_timerEventLock, 0, ref acquiredEventTimerLock);
            if (acquiredEventTimerLock)
            {
                try
                {
                    _Logger.Debug(String.Format("Set timer interval to trigger in {0} mS", TIMER_DELAY_AFTER_FILE_MODIFICATION));
                    _timer.Interval = TIMER_DELAY_AFTER_FILE_MODIFICATION;
                }
                finally
                {
                    Monitor.Exit(_timerEventLock);
                }
            }
            else
            {
                // if the timer thread is busy handling triggered events, trigger it again after it has finished
                using (EventLockManager lockManager = new EventLockManager(_eventsLock))
                {
                    _PendingTrigger = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// This is for diagnostic purpose.
        /// </summary>
        void ReportEvents()
        {
            // Each event is logged inside its own try, so one event that fails doesn't stop the
            // rest. Recurring events show their latest occurrence from
            // FindNearestPreviousRecurrence; one-time events show their ExactTime.
            using (EventLockManager lockManager = new EventLockManager(_eventsLock))
            {
                foreach (IScheduledEvent evt in _scheduledEvents)
                {
                    try
                    {
                        ScheduledEvent se = evt as ScheduledEvent;

                        DateTime now = DateTime.Now;
                        // With no recorded trigger, the creation time is used as the last trigger
                        // time.
                        DateTime lastTriggeredTime = se.LastTriggeredTime ?? se.CreatedTime;

                        if (se.RecurrenceType == RecurrenceType.OneTimeOnly)
                        {
                            _Logger.Debug(String.Format("Defined event: ID [{0}] Scheduled [{1}] [{2}] Last Triggered [{3}] Now [{4}]", se.EventID, se.RecurrenceType, se.ExactTime, lastTriggeredTime, now));
                        }
                        else
                        {
                            DateTime rangeStart = FindNearestPreviousRecurrence(se, now);
                            _Logger.Debug(String.Format("Defined event: ID [{0}] Scheduled [{1}] [{2}] Last Triggered [{3}] Now [{4}]", se.EventID, se.RecurrenceType, rangeStart, lastTriggeredTime, now));
                        }
                    }
                    catch (Exception exception)
                    {
                        _Logger.Debug(exception.Message, exception);
                    }
                }
            }
        }

        /// <summary>
        /// Date arithmetic keyed on RecurrenceType; the field for that type (Day, DayOfWeek or
        /// DayInterval) must have a value, or .Value throws. For weekly and every-N-days events it
        /// returns the most recent scheduled moment up to now. For monthly events it returns now
        /// while an occurrence is outstanding, and otherwise the last trigger time.
        /// </summary>
        public static DateTime FindNearestPreviousRecurrence(IScheduledEvent evt, DateTime now)
        {
            // Midnight of now's date; the weekly and every-N-days branches add TimeOfDay to it.
            DateTime nowDate = new DateTime(now.Year, now.Month, now.Day);

            DateTime result = now;
            if (evt.RecurrenceType == RecurrenceType.Monthly)
            {
                DateTime startDate = new DateTime();

                // get last month
                int lastMonthDays = DateTime.DaysInMonth(now.AddMonths(-1).Year, now.AddMonths(-1).Month);
                // Previous month's occurrence, clamped to that month's length: Day 31 after a
                // 30-day month lands on day 30 at TimeOfDay.
                if (lastMonthDays < evt.Day.Value)
                {
                    startDate = new DateTime(now.AddMonths(-1).Year, now.AddMonths(-1).Month, lastMonthDays) + evt.TimeOfDay;
                }
                else
                {
                    startDate = new DateTime(now.AddMonths(-1).Year, now.AddMonths(-1).Month, evt.Day.Value) + evt.TimeOfDay;
                }

                // This month's occurrence, clamped the same way.
                int thisMonthDays = DateTime.DaysInMonth(now.Year, now.Month);
                DateTime endDate = new DateTime();
                if (evt.Day.Value > thisMonthDays)
                {
                    endDate = new DateTime(now.Year, now.Month, thisMonthDays ) + evt.TimeOfDay;
                }
                else
                {
                    endDate = new DateTime(now.Year, now.Month, evt.Day.Value) + evt.TimeOfDay;
                }

                DateTime lastTriggeredTime = evt.LastTriggeredTime ?? evt.CreatedTime;
                if (lastTriggeredTime < startDate)
                {
                    // No trigger since last month's occurrence, so one is overdue and now is
                    // returned.
                    result = now;
                }
                else if (endDate < now && lastTriggeredTime < endDate)
                {
                    // This month's occurrence has passed with no trigger after it, so now is
                    // returned.
                    result = now;
                }
                else
                {
                    // Already triggered for the current period. Example: Day 10 at 09:00, last
                    // triggered on day 10 at 09:01 of this month, now day 20; neither test holds,
                    // so that trigger time is returned.
                    result = lastTriggeredTime;
                }
            }
            else if (evt.RecurrenceType == RecurrenceType.Weekly)
            {
                // Offset within a Sunday-first week, from -6 to 6. Example: a Friday 10:00 event
                // checked on a Wednesday gives +2, a Friday still ahead, so the result steps back
                // 7 days to last Friday 10:00. A Monday event checked on a Wednesday gives -2,
                // which returns this week's Monday at 10:00.
                int diff = (int)evt.DayOfWeek.Value - (int)now.DayOfWeek;
                DateTime eventDayThisWeek = nowDate.AddDays(diff);

                if (now < (eventDayThisWeek + evt.TimeOfDay))
                {
                    result = nowDate.AddDays(diff - 7) + evt.TimeOfDay;
                }
                else
                {
                    result = eventDayThisWeek + evt.TimeOfDay;
                }
            }
            else // every X day
            {
                // Whole days from the creation date to today. Example: interval 3, created on day
                // D, today D+7: 7 % 3 = 1, so the latest occurrence was yesterday, D+6, at
                // TimeOfDay.
                int diff = (nowDate - evt.CreatedTime.Date).Days;
                int daysSinceLastOccurrence = diff % evt.DayInterval.Value;
                if (daysSinceLastOccurrence == 0)
                {
                    // Today is an occurrence day, but today's time counts only once strictly
                    // passed. Example: interval 3, today D+6 at 08:00 with TimeOfDay 09:00 gives
                    // D+3 at 09:00.
                    if (now > nowDate + evt.TimeOfDay)
                    {
                        result = nowDate + evt.TimeOfDay;
                    }
                    else
                    {
                        result = nowDate.AddDays(-evt.DayInterval.Value) + evt.TimeOfDay;
                    }
                }
                else
                {
                    result = nowDate.AddDays(-daysSinceLastOccurrence) + evt.TimeOfDay;
                }
            }

            return result;
        }

        /// <summary>
        /// One entry per event in list order, so an AppID repeats once for each of its events.
        /// </summary>
        public List<String> GetEventsAppIdList()
        {
            List<String> ret = new List<String>();
            foreach(IScheduledEvent evt in _scheduledEvents)
            {
                ret.Add(evt.AppID);
            }

            return ret;
        }
    }

    #endregion
}
