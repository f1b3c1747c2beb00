using Torritix.Obviria.Logger;
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Diagnostics;
using System.Timers;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Allows for service state monitoring. Both service side and client side apps are expected to use the same monitor
    /// The service attaches with serviceSide = true and owns the map.
    /// Clients attach with serviceSide = false and open the existing map. 
    /// Clients can register to receive state change events
    /// </summary>
    public partial class ServiceStateMonitor : IDisposable
    {
        #region states
        /// <summary>
        /// To address serviceability issues and allow a nesting structure of adding additional states
        /// in the current production version without breaking compatibility 
        /// start each "set" by skipping to the next 10k
        /// </summary>
        private const int MAIN_STATES_SECTION = 0; // 0 - 9999
        /// <summary>
        /// Each group of states gets its own block of 10000 values. New states can be added inside
        /// a block without renumbering the others, and a client can still map an unknown value to
        /// its block; e.g. 20007 reads as SelfUpdate.
        /// </summary>
        private const int REBOOT_SECTION      = MAIN_STATES_SECTION + 10000; // 10000 - 19999
        private const int UPDATES_SECTION     = REBOOT_SECTION + 10000;      // 20000 - 29999
        private const int END_SERVICE_SECTION = UPDATES_SECTION + 10000;     // 30000 - 39999
        /// <summary>
        /// Values from 40000 up to TEST_CASE_SECTION are reserved. The getter maps any undefined
        /// value in that range to Unavailable.
        /// </summary>
        private const int FUTURE_SECTIONS     = END_SERVICE_SECTION + 10000; // 40000 - 99999
        /// <summary>
        /// Test states start at 100000, above every other section, so a single comparison against
        /// ExitTest filters them all out.
        /// </summary>
        private const int TEST_CASE_SECTION   = 100000;

        /// <summary>
        /// For thread and process synchronization purposes to ensure that at most one thread or process is reading or changing the state
        /// </summary>
        private const string MUTEX_NAME = @"Global\C38064A0-7F12-4395-AAA8-D8C17CE52A8A";

        /// <summary>
        /// The memory mapped file name
        /// </summary>
        private const string MAP_NAME = @"Global\87D83609-C361-4429-82BA-CEEC1E4E7669";

        /// <summary>
        /// Managers are expected to use a program by this name to manage the service state when run in test mode
        /// </summary>
        private const string TEST_HOST_PROGRAM = "testhost.x86.exe";

        /// <summary>
        /// Valid service states
        /// </summary>
        public enum ServiceStates
        {
            // Standard states
            Unavailable                = MAIN_STATES_SECTION + 0,
            /// <summary>
            /// These numbers are stored in the shared map and read by other processes, so existing
            /// members must keep their values. 0, Unavailable, is also what a never-written state
            /// field reads as.
            /// </summary>
            Starting                   = MAIN_STATES_SECTION + 1,
            Ready                      = MAIN_STATES_SECTION + 2,
            Available                  = MAIN_STATES_SECTION + 3,
            OperationInProgress        = MAIN_STATES_SECTION + 4,

            // Errata
            RebootPending              = REBOOT_SECTION + 0,
            RebootRequired             = REBOOT_SECTION + 1,

            // Self updates
            SelfUpdate                 = UPDATES_SECTION + 0,
            SelfUpdateRestartPending   = UPDATES_SECTION + 1,
            SelfUpdateStopping         = UPDATES_SECTION + 2,
            SelfUpdateStopped          = UPDATES_SECTION + 3,
            SelfUpdateRestarting       = UPDATES_SECTION + 4,
            ApplyPendingUpdates        = UPDATES_SECTION + 5,

            // Exiting service
            Stopping                   = END_SERVICE_SECTION + 0,
            ShuttingDown               = END_SERVICE_SECTION + 1,
            Stopped                    = END_SERVICE_SECTION + 2,
            Shutdown                   = END_SERVICE_SECTION + 3,

            // Test states
            ExitTest                   = TEST_CASE_SECTION,
            TestState1                 = TEST_CASE_SECTION + 1,
            TestState2                 = TEST_CASE_SECTION + 2,
            TestState3                 = TEST_CASE_SECTION + 3,
            TestState4                 = TEST_CASE_SECTION + 4
        }

        /// <summary>
        /// Is the monitor disabled due to a failure
        /// </summary>
        public bool IsDisabled
        {
            get { return !_MonitoringIsEnabled; }
        }

        /// <summary>
        /// Is the current state available for new requests?
        /// </summary>
        public bool IsAvailable
        {
            get { return IsAvailableState(CurrentServiceState); }
        }

        /// <summary>
        /// Determines if the supplied state is one where the service can accept new requests
        /// </summary>
        /// <param name="state">the state to test</param>
        /// <returns>true if the operation can be performed</returns>
        public static bool IsAvailableState(ServiceStates state)
        {
            // Ready and Available both accept requests. OperationInProgress counts as busy, not
            // available.
            return (state == ServiceStates.Available) || (state == ServiceStates.Ready);
        }

        /// <summary>
        /// Is the current state unavailable for new requests?
        /// </summary>
        public bool IsBlocked
        {
            get { return IsBlockedState(CurrentServiceState); }
        }

        /// <summary>
        /// Determines if the supplied state is one where the service can not accept new requests
        /// </summary>
        /// <param name="state">the state to test</param>
        /// <returns>true if the operation can be performed</returns>
        public static bool IsBlockedState(ServiceStates state)
        {
            // Anything other than available or busy is considered to be blocked - even if it is just starting...
            return !IsAvailableState(state) && !IsBusyState(state);
        }

        public bool IsReady
        {
            get { return CurrentServiceState == ServiceStates.Ready; }
        }

        public bool IsBusy
        {
            get { return IsBusyState(CurrentServiceState); }
        }

        public static bool IsBusyState(ServiceStates state)
        {
            return state == ServiceStates.OperationInProgress;
        }

        public static bool IsStarting(ServiceStates state)
        {
            // A self-update restart counts as starting, so the setter lets a stopping or stopped
            // service move to it.
            return state == ServiceStates.Starting || state == ServiceStates.SelfUpdateRestarting;
        }

        public static bool IsStopping(ServiceStates state)
        {
            return state == ServiceStates.ShuttingDown || state == ServiceStates.Stopping || state == ServiceStates.SelfUpdateStopping;
        }

        public static bool IsStopped(ServiceStates state)
        {
            return state == ServiceStates.Stopped || state == ServiceStates.Shutdown || state == ServiceStates.SelfUpdateStopped;
        }

        public static bool IsRebootNeeded(ServiceStates state)
        {
            return state == ServiceStates.RebootRequired || state == ServiceStates.RebootPending;
        }

        public static bool IsSelfOrChainedUpdate(ServiceStates state)
        {
            return state == ServiceStates.SelfUpdate ||
                   state == ServiceStates.SelfUpdateRestartPending ||
                   state == ServiceStates.SelfUpdateStopped ||
                   state == ServiceStates.SelfUpdateStopping ||
                   state == ServiceStates.SelfUpdateRestarting ||
                   state == ServiceStates.ApplyPendingUpdates;
        }

        public static bool IsSelfUpdateStopped(ServiceStates state)
        {
            return state == ServiceStates.SelfUpdateStopped ||
                   state == ServiceStates.SelfUpdateStopping ||
                   state == ServiceStates.SelfUpdateRestartPending;
        }

        public static bool IsRestart(ServiceStates state)
        {
            return state == ServiceStates.RebootPending   ||
                   state == ServiceStates.RebootRequired  ||
                   state == ServiceStates.SelfUpdateRestarting ||
                   state == ServiceStates.SelfUpdateRestartPending;
        }

        /// <summary>
        /// The current state of the service
        /// </summary>
        public ServiceStates CurrentServiceState
        {
            get
            {
                // Unavailable stays in place if the read fails.
                int state = (int)ServiceStates.Unavailable;
                bool success = ReadInt32(STATE_OFFSET, ref state);

                // Enum.IsDefined also accepts the test states.
                if (success && Enum.IsDefined(typeof(ServiceStates), state))
                {
                    return (ServiceStates)state;
                }

                // Client side code depends on the map existing; if it is missing then the service must be available
                if (_IsServiceSide)
                {
                    // On the service side, an unreadable or unknown value reports Available rather
                    // than blocking the service's own callers.
                    return ServiceStates.Available;
                }

                // Value 0 is reserved for the default value when unset...
                if (!success || state == (int)ServiceStates.Unavailable)
                {
                    // On the client, a failed read or an unwritten 0 reports Unavailable.
                    return ServiceStates.Unavailable;
                }

                // Otherwise try to be smart and guess at the state range from the value
                if (state < REBOOT_SECTION)
                {
                    // Undefined values map to one representative member of their block. E.g. 5
                    // gives OperationInProgress, 10003 RebootRequired, 20009 SelfUpdate, 30005
                    // Stopped, and 40000 or above Unavailable. Negative values also fall into the
                    // first block.
                    return ServiceStates.OperationInProgress;
                }

                if (state < UPDATES_SECTION)
                {
                    return ServiceStates.RebootRequired;
                }

                if (state < END_SERVICE_SECTION)
                {
                    return ServiceStates.SelfUpdate;
                }

                if (state < FUTURE_SECTIONS)
                {
                    return ServiceStates.Stopped;
                }

                return ServiceStates.Unavailable;
            }

            set
            {
                // Every value from ExitTest up is dropped with a warning before any map access.
                if (value >= ServiceStates.ExitTest)
                {
                    _Logger.Warn("Test case states are ignored in release mode");
                    return;
                }

                // Clients and a disabled monitor cannot write, and the call returns silently;
                // clients also log an error.
                if (!CanWrite())
                {
                    return;
                }

                // The view and the global mutex are held across the read, the transition checks
                // and all writes. No other writer can change the state in between, and clients see
                // state, time and sequence together.
                CreateSynchronizedView();

                try
                {
                    // This read nests inside the held view; the thread-local count keeps the mutex
                    // from being waited on a second time.
                    ServiceStates currentState = this.CurrentServiceState;

                    // If the value is already set to what's being asked, then don't do anything
                    if (value == currentState)
                    {
                        // Rewriting the same state would advance the sequence and fire a spurious
                        // StateChangedEvent.
                        return;
                    }

                    // Stopping can only move to "Stopped" or start the service
                    if (IsStopping(currentState) && !IsStopped(value) && !IsStarting(value))
                    {
                        // E.g. Stopping to Available is ignored, while Stopping to Stopped or to
                        // Starting is accepted.
                        return;
                    }

                    // Stopped can only move to "Starting"
                    if (IsStopped(currentState) && !IsStarting(value))
                    {
                        // E.g. Stopped to Ready is ignored until Starting or SelfUpdateRestarting
                        // has been set.
                        return;
                    }

                    DateTime whenChanged = DateTime.Now;
                    // The state is written before the sequence is advanced. Clients detect changes
                    // by the sequence alone.
                    this.Write((int)value, STATE_OFFSET);

                    if (_IsServiceSide)
                    {
                        this.StateChangedTime = whenChanged;

                        // Advance the transition sequence number
                        long sequence = this.TransitionSequence;
                        // Without this increment, ProcessEvents on the clients sees no transition
                        // and raises no StateChangedEvent.
                        sequence++;

                        this.TransitionSequence = sequence;
                    }
                    
                    _Logger.Info(string.Format("[{0}] Current Service State changed from {1} to {2} at {3}", this.TransitionSequence, currentState, value, whenChanged));
                }
                catch (Exception exc)
                {
                    // Failures are logged, not rethrown, so a state write never fails the caller.
                    _Logger.Error(exc.Message, exc);
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }

        /// <summary>
        /// The time at which the service transitioned to the current state (local time)
        /// </summary>
        public DateTime StateChangedTime
        {
            get
            {
                // If the time is not yet set then fall back on the instance start time
                long binaryTime = _InstanceStartTime.ToBinary();
                // Falls back to the instance start time only when the read fails. An unwritten
                // field reads as 0, which FromBinary turns into DateTime.MinValue.
                ReadInt64(TIME_OFFSET, ref binaryTime);
                return DateTime.FromBinary(binaryTime).ToLocalTime();
            }

            set
            {
                // Stored as UTC in ToBinary form, so readers in other processes convert it back
                // with FromBinary regardless of their local time zone.
                this.Write(value.ToUniversalTime().ToBinary(), TIME_OFFSET);
            }
        }

        /// <summary>
        /// The amount of time the service has been in the current state
        /// </summary>
        public TimeSpan TimeInCurrentState
        {
            get
            {
                if (IsDisabled)
                {
                    // Once the monitor is disabled, this reports the time since disabling instead
                    // of the time spent in a state.
                    return DateTime.UtcNow - _DisabledTime;
                }

                long binaryTime = _InstanceStartTime.ToBinary();
                ReadInt64(TIME_OFFSET, ref binaryTime);
                // Both sides of the subtraction are UTC, because the stored value was written with
                // ToUniversalTime.
                return DateTime.UtcNow - DateTime.FromBinary(binaryTime);
            }
        }

        /// <summary>
        /// If the service is busy, what operation is going on?
        /// </summary>
        public string BusyStateInfo
        {
            get
            {
                string busyInfo = string.Empty;
                this.ReadString(BUSY_INFO_OFFSET, ref busyInfo);
                return busyInfo;
            }
        }

        /// <summary>
        /// Get the value of a named property from the busy info. The busyInfo string is expected to be a set, comma separated list of
        /// key=value pairs
        /// </summary>
        /// <param name="key">the key to find - the first match is returned</param>
        /// <returns>the associated value or empty string if the key is not found</returns>
        public string GetBusyProperty(string key)
        {
            string busy = BusyStateInfo;

            if (string.IsNullOrWhiteSpace(busy) || string.IsNullOrWhiteSpace(key))
            {
                return string.Empty;
            }

            // E.g. "Operation Name=Scan, Owner=Agent" with key "owner" gives "Agent". Keys match
            // case-insensitively after trimming and the first match wins. A pair with no '=' or
            // more than one '=' is skipped.
            string[] parts = busy.Split(new char[] { ',' });

            foreach (var part in parts)
            {
                if (!string.IsNullOrWhiteSpace(part))
                {
                    string[] keyVal = part.Split(new char[] { '=' });

                    if (keyVal.Length == 2)
                    {
                        if (keyVal[0].Trim().Equals(key, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return keyVal[1].Trim();
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// If the service is busy set information on it
        /// </summary>
        /// <param name="busyInfo">the information describing the state to set</param>
        public void SetBusyInfo(string busyInfo)
        {
            // Only the busy info changes here; the state is left as is.
            Write(busyInfo, BUSY_INFO_OFFSET);
        }

        /// <summary>
        /// Set the service state to busy with descriptive info
        /// </summary>
        /// <param name="busyInfo">information about what the state is</param>
        public void SetBusy(string busyInfo)
        {
            _Logger.Info("Started operation " + busyInfo);

            // Info and state are written under one held view, so a client never sees
            // OperationInProgress together with the previous operation's info.
            CreateSynchronizedView();

            try
            {
                Write(busyInfo, BUSY_INFO_OFFSET);
                this.CurrentServiceState = ServiceStates.OperationInProgress;
            }
            finally
            {
                CloseSynchronizedView();
            }
        }

        /// <summary>
        /// Defines categorical usage of the service
        /// </summary>
        public enum OperationCategory
        {
            Other = 0,
            Scan = 1,
            Download = 2,
            Install = 3
        }

        /// <summary>
        /// Set the category of the current operation
        /// </summary>
        public OperationCategory BusyCategory
        {
            get
            {
                int cat = (int)OperationCategory.Other;

                // Values outside the enum read as Other; the same rule applies to
                // RemainingDuration below.
                if (ReadInt32(BUSY_CATEGORY_OFFSET, ref cat) && Enum.IsDefined(typeof(OperationCategory), cat))
                {
                    return (OperationCategory)cat;
                }

                return OperationCategory.Other;
            }
            set
            {
                this.Write((int)value, BUSY_CATEGORY_OFFSET);
            }
        }

        /// <summary>
        /// Defines approximate durations of operations
        /// </summary>
        public enum EstimatedDuration
        {
            Indeterminate = 0,
            Short = 1,
            Long = 2
        }

        /// <summary>
        /// Provides a rough guess to clients as to the length of the current operation
        /// </summary>
        public EstimatedDuration RemainingDuration
        {
            get
            {
                int estimate = (int)EstimatedDuration.Indeterminate;

                if (ReadInt32(BUSY_ESTIMATE_OFFSET, ref estimate) && Enum.IsDefined(typeof(EstimatedDuration), estimate))
                {
                    return (EstimatedDuration)estimate;
                }

                return EstimatedDuration.Indeterminate;
            }
            set
            {
                this.Write((int)value, BUSY_ESTIMATE_OFFSET);
            }
        }

        /// <summary>
        /// The version of the service 
        /// </summary>
        public Version ServiceVersion
        {
            get
            {
                // All four parts are read under one held view, so a concurrent version write
                // cannot produce a mixed version.
                CreateSynchronizedView();

                try
                {
                    int major = 0, minor = 0, build = 0, revision = 0;
                    bool success = ReadInt32(VERSION_MAJOR_OFFSET, ref major) &&
                                   ReadInt32(VERSION_MINOR_OFFSET, ref minor) &&
                                   ReadInt32(VERSION_BUILD_OFFSET, ref build) &&
                                   ReadInt32(VERSION_REV_OFFSET, ref revision);

                    return success ? new Version(major, minor, build, revision) : new Version(1, 0, 0, 0);
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
            set
            {
                CreateSynchronizedView();

                try
                {
                    // Build or Revision of a Version that does not define them is -1 and is stored
                    // as is.
                    this.Write(value.Major, VERSION_MAJOR_OFFSET);
                    this.Write(value.Minor, VERSION_MINOR_OFFSET);
                    this.Write(value.Build, VERSION_BUILD_OFFSET);
                    this.Write(value.Revision, VERSION_REV_OFFSET);
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }
        #endregion

        #region monitor registration
        /// <summary>
        /// Strings occupy fixed 1024-byte slots starting at 16K. 16 slots of 1024 bytes from 16384
        /// end at 32768, which equals MAP_SIZE.
        /// </summary>
        private const int ONE_K = 1024;

        /// <summary>
        /// The size of all strings must be this or less
        /// </summary>
        private const int MAX_STRING_BYTES = ONE_K;

        /// <summary>
        /// The maximum number of strings that can be used
        /// </summary>
        private const int MAX_NUMBER_OF_STRINGS = 16;

        /// <summary>
        /// Arbitrary strings start here
        /// </summary>
        private const int STRINGS_OFFSET = 16 * ONE_K;

        /// <summary>
        /// Two bytes per character, less room reserved for the length and the terminator
        /// </summary>
        private const int MAX_STRING_LENGTH = (MAX_STRING_BYTES / 2) - 4;

        /// <summary>
        /// The version number for this monitor implementation
        /// </summary>
        private const int MONITOR_VERSION = 1;

        /// <summary>
        /// The version number for the service states
        /// </summary>
        private const int SERVICE_STATES_VERSION = 2;

        /// <summary>
        /// When no busy info is provided by the service then we poll periodically to be sure we see it eventually
        /// </summary>
        private const int DEFAULT_POLL_INTERVAL = 250;

        /// <summary>
        /// More frequent polling when the state is busy to reduce the potential to miss progress behavior
        /// </summary>
        private const int OPERATION_POLL_INTERVAL = 100;

        /// <summary>
        /// If waiting for the map to come available then poll at this interval
        /// </summary>
        private const int WAIT_FOR_MAP_INTERVAL = 1000;

        /// <summary>
        /// Busy info property keys
        /// </summary>
        public const string OPERATION_NAME = "Operation Name";
        public const string OWNER = "Owner";
        public const string APPLICATION_VERSION = "Application Version";
        public const string OPERATION_ID = "Operation ID";

        /// <summary>
        /// How long to wait for the global mutex (mS)
        /// </summary>
        private const int MUTEX_TIMEOUT = 5000;

        /// <summary>
        /// How long to wait for the event processing lock (mS)
        /// </summary>
        private const int PROCESSING_LOCK_TIMEOUT = 50;

        /// <summary>
        /// -1 is below every sequence, so after a reset the first comparison always counts as new
        /// unless a baseline is taken first.
        /// </summary>
        private const int NOT_SET = -1;

        /// <summary>
        /// Positions of the parameters within operation content
        /// </summary>
        private const int OPERATION_ID_INDEX = 0;
        private const int OPERATION_NAME_INDEX = 1;

        #region field offsets
        /// <summary>
        /// Byte offsets of the fixed-size fields: 4 bytes for int32 and float, 8 for int64 and
        /// binary DateTime, 1 for bool. That places heartbeat at 8, the version parts at 16 to 28,
        /// the transition sequence at 32, state at 40, time at 44, notification sequence at 60,
        /// progress sequence at 68, the four flags at 108 to 111, and the scheduled action at 136.
        /// Service and clients read the same offsets, so an existing field must not move;
        /// everything stays below the string area at 16384.
        /// </summary>
        private const int MONITOR_VERSION_OFFSET = 0;
        private const int STATES_VERSION_OFFSET  = MONITOR_VERSION_OFFSET + 4;
        private const int HEARTBEAT_OFFSET       = STATES_VERSION_OFFSET + 4;
        private const int VERSION_MAJOR_OFFSET   = HEARTBEAT_OFFSET + 8;
        private const int VERSION_MINOR_OFFSET   = VERSION_MAJOR_OFFSET + 4;
        private const int VERSION_BUILD_OFFSET   = VERSION_MINOR_OFFSET + 4;
        private const int VERSION_REV_OFFSET     = VERSION_BUILD_OFFSET + 4;
        private const int SEQUENCE_OFFSET         = VERSION_REV_OFFSET + 4;
        private const int STATE_OFFSET           = SEQUENCE_OFFSET + 8;
        private const int TIME_OFFSET            = STATE_OFFSET + 4;
        private const int BUSY_CATEGORY_OFFSET   = TIME_OFFSET + 8;
        private const int BUSY_ESTIMATE_OFFSET   = BUSY_CATEGORY_OFFSET + 4;
        private const int NOTIFICATION_SEQUENCE_OFFSET = BUSY_ESTIMATE_OFFSET + 4;
        private const int PROGRESS_SEQUENCE_OFFSET = NOTIFICATION_SEQUENCE_OFFSET + 8;
        private const int PROGRESS_CURRENT_ITEM_OFFSET = PROGRESS_SEQUENCE_OFFSET + 8;
        private const int PROGRESS_TOTAL_ITEMS_OFFSET  = PROGRESS_CURRENT_ITEM_OFFSET + 4;
        private const int PROGRESS_STAGE_COMPLETION_OFFSET = PROGRESS_TOTAL_ITEMS_OFFSET + 4;
        private const int PROGRESS_COMPLETION_OFFSET   = PROGRESS_STAGE_COMPLETION_OFFSET + 4;
        private const int PROGRESS_DOWNLOADED_BYTES_OFFSET = PROGRESS_COMPLETION_OFFSET + 4;
        private const int PROGRESS_TOTAL_BYTES_TO_DOWNLOAD_OFFSET = PROGRESS_DOWNLOADED_BYTES_OFFSET + 8;
        private const int PROGRESS_COMPLETED_OFFSET    = PROGRESS_TOTAL_BYTES_TO_DOWNLOAD_OFFSET + 8;
        private const int PROGRESS_FAULTED_OFFSET      = PROGRESS_COMPLETED_OFFSET + 1;
        private const int PROGRESS_CANCEL_REQUESTED_OFFSET = PROGRESS_FAULTED_OFFSET + 1;
        private const int PROGRESS_CANCELED_OFFSET         = PROGRESS_CANCEL_REQUESTED_OFFSET + 1;
        private const int USERNAMES_SEQUENCE_OFFSET        = PROGRESS_CANCELED_OFFSET + 1;
        private const int START_OPERATION_SEQUENCE_OFFSET  = USERNAMES_SEQUENCE_OFFSET + 8;
        private const int STOP_OPERATION_SEQUENCE_OFFSET   = START_OPERATION_SEQUENCE_OFFSET + 8;
        private const int SCHEDULED_ACTION_OFFSET          = STOP_OPERATION_SEQUENCE_OFFSET + 8;

        // String map offsets
        private const int BUSY_INFO_OFFSET            = STRINGS_OFFSET;
        /// <summary>
        /// String slots advance in 1024-byte steps: busy info 16384, item name 17408, stage 18432,
        /// notification 19456, user names 20480, start operation 21504, stop operation 22528.
        /// </summary>
        private const int PROGRESS_ITEM_NAME_OFFSET   = BUSY_INFO_OFFSET + MAX_STRING_BYTES;
        private const int PROGRESS_ITEM_ID_OFFSET     = ONE_K;
        private const int PROGRESS_STAGE_OFFSET       = PROGRESS_ITEM_NAME_OFFSET + MAX_STRING_BYTES;
        private const int NOTIFICATION_CONTENT_OFFSET = PROGRESS_STAGE_OFFSET + MAX_STRING_BYTES;
        private const int USER_NAMES_OFFSET           = NOTIFICATION_CONTENT_OFFSET + MAX_STRING_BYTES;
        private const int START_OPERATION_CONTENT_OFFSET = USER_NAMES_OFFSET + MAX_STRING_BYTES;
        private const int STOP_OPERATION_CONTENT_OFFSET  = START_OPERATION_CONTENT_OFFSET + MAX_STRING_BYTES;

        // Make the amount of overhead obvious for planning purposes
        private const int MAP_SIZE = (32*ONE_K) + MONITOR_VERSION_OFFSET;
        #endregion

        #region monitor version 1 information
        private readonly Object _ProgressEventLock = new Object();
        private readonly Object _EventTimerLock = new Object();
        /// <summary>
        /// Serializes CreateMap and OpenExistingMap within this process; these run before the
        /// global mutex can guard a view.
        /// </summary>
        private readonly Object _MapLock = new Object(); // To support opening the map here without the global mutex
        /// <summary>
        /// Keeps timer ticks, direct ProcessEvents calls and Dispose from running at the same time.
        /// </summary>
        private readonly Object _ProcessingLock = new Object(); // To support interlocked event processing

        /// <summary>
        /// The last sequence number we've recorded - initialized to not set
        /// </summary>
        private long _LastTransitionSequence = NOT_SET;

        /// <summary>
        /// The last heartbeat we've seen...
        /// </summary>
        private long _LastServiceHeartbeat = NOT_SET;

        /// <summary>
        /// The last progress sequence number received
        /// </summary>
        private long _LastProgressSequence = NOT_SET;

        /// <summary>
        /// The last notification received
        /// </summary>
        private long _LastNotificationSequence = NOT_SET;

        /// <summary>
        /// The last received operation start sequence
        /// </summary>
        private long _LastStartOperationSequence = NOT_SET;

        /// <summary>
        /// The last received operation stop sequence
        /// </summary>
        private long _LastStopOperationSequence = NOT_SET;

        /// <summary>
        /// The last received user names sequence
        /// </summary>
        private long _LastUserNamesSequence = NOT_SET;
        #endregion

        /// <summary>
        /// Notifies clients whenever the service has changed into a new state. 
        /// Note that clients who register late may miss transitions that occur before registration
        /// </summary>
        public event EventHandler<ServiceStateChangedEventArgs> StateChangedEvent;

        /// <summary>
        /// A subset of change events that notify about the service transitioning into the Available state
        /// It is provided because most clients probably don't care about other transitions, but they probably do care 
        /// about when the service is available to be called again
        /// </summary>
        public event EventHandler<ServiceStateChangedEventArgs> ServiceAvailableEvent;

        /// <summary>
        /// Notifies clients whenever the service has made progress in an operation that it is performing
        /// </summary>
        private event EventHandler<OperationProgressChangedEventArgs> _ProgressChangedEvent;
        /// <summary>
        /// Adding a handler while an operation is running replays the latest progress to that
        /// handler alone, so a late subscriber starts with current values. This needs a progress
        /// sequence this monitor has already seen.
        /// </summary>
        public event EventHandler<OperationProgressChangedEventArgs> ProgressChangedEvent
        {
            add
            {
                lock (_ProgressEventLock)
                {
                    _ProgressChangedEvent += value;

                    // Scenario: client subscribes in the middle of an operation and the service is already busy.
                    // This code should let the client get back in sync.. BUT the progress sequence must advance on the "producing" side...
                    if (OperationId != null && IsBusy && _LastProgressSequence > NOT_SET)
                    {
                        try
                        {
                            // Handler errors are logged so that a faulty subscriber does not break
                            // the subscription.
                            value(this, BuildProgressChangedEventArgs(_LastProgressSequence));
                        }
                        catch (Exception exc)
                        {
                            _Logger.Error(exc.Message, exc);
                        }
                    }
                }
            }

            remove
            {
                lock (_ProgressEventLock)
                {
                    _ProgressChangedEvent -= value;
                }
            }
        }

        /// <summary>
        /// Notifies clients that the service is still running if no transition occurs for some time
        /// </summary>
        public event EventHandler<HeatbeatEventArgs> HeartbeatEvent;

        /// <summary>
        /// Notifies clients that arbitrary notification strings may be available
        /// </summary>
        public event EventHandler<NotificationEventArgs> NotificationEvent;

        /// <summary>
        /// Notifies clients when an operation starts
        /// </summary>
        public event EventHandler<String> StartOperationEvent;

        /// <summary>
        /// Notifies clients when an operation ends
        /// </summary>
        public event EventHandler<String> StopOperationEvent; 

        /// <summary>
        /// Subscribe with eventTimer to be notified of service state and progress change events
        /// </summary>
        private System.Timers.Timer _EventTimer;

        /// <summary>
        /// The last state we've seen...
        /// </summary>
        private ServiceStates _LastServiceState;

        /// <summary>
        /// Only valid on the client side
        /// </summary>
        private string[] _UserNames;

        /// <summary>
        /// Guards access to the user names
        /// </summary>
        private ReaderWriterLockSlim _UserNamesLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        /// <summary>
        /// The memory mapped file
        /// </summary>
        private MemoryMappedFile _MemoryMap;

        /// <summary>
        /// A view of the memory mapped file which can be accessed across processes
        /// </summary>
        private MemoryMappedViewStream _View;

        /// <summary>
        /// True once the map has been created or opened
        /// </summary>
        private bool _MapExists;

        /// <summary>
        /// Tracks the usage count for the binary reader/writer
        /// </summary>
        private readonly ThreadLocal<int> _ViewReferenceCount = new ThreadLocal<int>();

        /// <summary>
        /// The last exception that occurred
        /// </summary>
        private Exception _LastException;

        /// <summary>
        /// A handle for binary writing
        /// </summary>
        private BinaryWriter _Bw;

        /// <summary>
        /// A handle for binary reading
        /// </summary>
        private BinaryReader _Br;

        /// <summary>
        /// A handle for writing text values
        /// </summary>
        private StreamWriter _Sw;

        /// <summary>
        /// A handle for reading string
        /// </summary>
        private StreamReader _Sr;

        private bool _MonitoringIsEnabled = true;

        /// <summary>
        /// The time the monitoring instance was disabled (usually due to an exception)
        /// </summary>
        private DateTime _DisabledTime = DateTime.MaxValue;

        /// <summary>
        /// A mutex to guard the view
        /// </summary>
        private Mutex _AccessLock;

        /// <summary>
        /// A logger...
        /// </summary>
        private ILog _Logger;

        #endregion

        private bool _Disposed;

        private bool _IsServiceSide;

        /// <summary>
        /// The time this monitor instance was created
        /// </summary>
        private readonly DateTime _InstanceStartTime;

        /// <summary>
        /// A timer to measure the impact of the monitor on operations
        /// </summary>
        private readonly Stopwatch _ExecutionTimer;

        /// <summary>
        /// Constructor failures are caught and turn the monitor off (IsDisabled) instead of
        /// throwing.
        /// </summary>
        internal ServiceStateMonitor(bool isServiceSide)
        {
            _IsServiceSide = isServiceSide;
            _Logger = LogManager.GetLogger(typeof(ServiceStateMonitor));
            _InstanceStartTime = DateTime.UtcNow;
            _ExecutionTimer = new Stopwatch();

            try
            {
                var securityIdentifier = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);

                var mutexSecurity = new MutexSecurity();
                // Authenticated users get Synchronize and Modify, so client processes under other
                // accounts can wait on and release the named mutex.
                mutexSecurity.AddAccessRule(new MutexAccessRule(securityIdentifier, MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Allow));

                bool isNew;
                // The first caller creates the named mutex. Later callers open it, and the
                // security argument is applied only on creation.
                _AccessLock = new Mutex(false, MUTEX_NAME, out isNew, mutexSecurity);

                if (_IsServiceSide)
                {
                    // CreateMap already disables monitoring on failure, so there is nothing more
                    // to do here.
                    if (!CreateMap())
                    {
                        return;
                    }

                    // The header is written right after creation. Until it is, clients read a 0
                    // monitor version and CanRead returns false.
                    this.Write(MONITOR_VERSION, MONITOR_VERSION_OFFSET);
                    this.Write(SERVICE_STATES_VERSION, STATES_VERSION_OFFSET);
                }
                else
                {
                    // The service may not have created the map yet. A failure here is ignored, and
                    // the event timer keeps retrying once a second.
                    OpenExistingMap();
                    StartEventMonitor();
                }

                _Logger.Info("Created service state monitor for app domain = " + AppDomain.CurrentDomain.FriendlyName);
            }
            catch (Exception exc)
            {
                DisableMonitoring(exc);
            }
        }

        #region timer based event mechanism
        private void SetMonitorIntervalForState()
        {
            lock (_EventTimerLock)
            {
                if (_EventTimer != null)
                {
                    // Polling speeds up from 250 ms to 100 ms while the service is busy.
                    this._EventTimer.Interval = IsBusy ? OPERATION_POLL_INTERVAL : DEFAULT_POLL_INTERVAL;
                }
            }
        }

        /// <summary>
        /// Enable event monitoring
        /// </summary>
        public void StartEventMonitor()
        {
            if (_IsServiceSide)
            {
                ProcessEvents();
            }

            // Wait until after any processing that would require the sequence numbers be cleared in other scenarios
            lock (_EventTimerLock)
            {
                if (_EventTimer != null)
                {
                    // A second start keeps the running timer and its baselines.
                    return; // Already started...
                }

                // Initialize our change detection tracking
                _LastTransitionSequence = NOT_SET;
                _LastServiceHeartbeat = NOT_SET;
                _LastProgressSequence = NOT_SET;
                _LastNotificationSequence = NOT_SET;
                _LastStartOperationSequence = NOT_SET;
                _LastStopOperationSequence = NOT_SET;
                _LastUserNamesSequence = NOT_SET;

                // AutoReset is off, and EventTimer_Elapsed rearms the timer at the end of each
                // tick, so ticks never overlap. The first tick comes after 1000 ms; the interval
                // drops to the polling rate only if the map already exists.
                this._EventTimer = new System.Timers.Timer(WAIT_FOR_MAP_INTERVAL) {AutoReset = false};

                if (_MapExists)
                {
                    SetMonitorIntervalForState();
                }

                _EventTimer.Elapsed += EventTimer_Elapsed;
                _EventTimer.Start();
            }
        }

        /// <summary>
        /// Disable event monitoring
        /// </summary>
        public void StopEventMonitor()
        {
            // Only the service side stops its timer. On clients this call does nothing, and
            // polling continues until Dispose or a failure.
            if (_IsServiceSide)
            {
                lock (_EventTimerLock)
                {
                    _EventTimer?.Stop();
                    // The timer is stopped first so no new tick starts; remaining changes are then
                    // processed before it is disposed.
                    ProcessEvents(); // Finish up any pending events first...

                    _EventTimer?.Dispose();
                    _EventTimer = null;
                }
            }
        }
        #endregion

        #region synchronized view access
        public void CloseSynchronizedView()
        {
            // The count is per thread. Nested Create/Close pairs on one thread only change the
            // count; the last Close flushes and closes the view and releases the global mutex.
            int references = _ViewReferenceCount.Value;

            if (references == 1)
            {
                try
                {
                    // Flushed before the mutex is released, so other processes see the writes once
                    // they acquire it.
                    _View.Flush();
                    _View.Dispose();
                    _View = null;
                    _Bw = null;
                    _Br = null;
                    _Sw = null;
                    _Sr = null;
                }
                catch (Exception exc)
                {
                    _Logger.Error(exc.Message, exc);
                }

                try
                {
                    // A release failure is logged and the count is still reset, so the thread does
                    // not stay stuck in a nested state.
                    _AccessLock?.ReleaseMutex();
                }
                catch (Exception exc)
                {
                    _Logger.Error(exc.Message, exc);
                }
                
                _ExecutionTimer.Stop();
                _ViewReferenceCount.Value = 0;
            }
            else if (references > 1)
            {
                _ViewReferenceCount.Value -= 1;
            }
            else
            {
                // A Close without a matching Create only logs. This also happens when Create
                // returned early because no map exists.
                _Logger.Warn($"Unexpected attempt to release the global lock while the reference count was {_ViewReferenceCount.Value}");
            }
        }

        public void CreateSynchronizedView()
        {
            // Without a map, no mutex is taken and no count is added.
            if (!_MapExists)
            {
                return;
            }

            int references = _ViewReferenceCount.Value;

            if (references == 0)
            {
                try
                {
                    _ExecutionTimer.Start();

                    // Waits at most 5000 ms. On timeout, a TimeoutException reaches the caller
                    // with no count taken.
                    if(_AccessLock.WaitOne(MUTEX_TIMEOUT))
                    {
                        _ViewReferenceCount.Value = 1;
                    }
                    else
                    {
                        throw new TimeoutException($"Unable to acquire the global mutex within {MUTEX_TIMEOUT}mS");
                    }
                }
                catch (AbandonedMutexException amexc)
                {
                    // An abandoned mutex, whose owner exited without releasing it, still gives
                    // this thread ownership, so it is used with a warning.
                    _ViewReferenceCount.Value = 1;
                    _Logger.Warn(amexc.Message);
                }
                
                try
                {
                    // Clients map the view read-only and get no writers; only the service side can
                    // write.
                    _View = _MemoryMap.CreateViewStream(0, 0, _IsServiceSide ? MemoryMappedFileAccess.ReadWrite : MemoryMappedFileAccess.Read);

                    if (_IsServiceSide)
                    {
                        // We use .NET helper classes to serialize parts of the structure since an individual chunk may vary over time
                        // we don't serialize the whole class per se
                        _Bw = new BinaryWriter(_View);
                        _Sw = new StreamWriter(_View);
                    }

                    // Even clients who only look at property values need a way to read the map
                    _Br = new BinaryReader(_View);
                    // Readers and writers are created fresh for each outermost view, so no
                    // buffered data survives from one hold to the next.
                    _Sr = new StreamReader(_View);
                }
                catch (Exception exc)
                {
                    // A view failure turns the monitor off. The mutex and count taken above stay
                    // held until the matching Close.
                    DisableMonitoring(exc);
                }
            }
            else if(references > 0)
            {
                // A nested call on the same thread only counts and does not wait again.
                _ViewReferenceCount.Value += 1;
            }
        }

        private void DisableMonitoring(Exception exc)
        {
            // Only the first failure is recorded. Later ones are ignored, so _LastException and
            // _DisabledTime keep the original cause.
            if (_MonitoringIsEnabled)
            {
                this._MonitoringIsEnabled = false;
                this._LastException = exc;
                this._DisabledTime = DateTime.UtcNow;
                _Logger.Error(exc.Message, exc);

                var otherSide = _IsServiceSide ? "Clients" : "Service";
                _Logger.Debug($"Unable to share the current service state with the {otherSide}");

                try
                {
                    _View?.Dispose();
                    _View = null;
                }
                catch (Exception exc2)
                {
                    _Logger.Error(exc2.Message, exc2);
                }
            }
        }
        #endregion

        public void InjectFailure()
        {
            // Use this to perform operations expected to throw exceptions - to test the logging and exception handling functionality
        }

        private bool CreateMap()
        {
            lock (_MapLock)
            {
                // Guard against cross-process memory mapped file access restrictions. These declarations allow for:
                // - Authenticated users and local administrators can read the map
                // - Local system has full control of the map
                try
                {
                    var securityIdentifier = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                    var securityDescriptor = new MemoryMappedFileSecurity();
                    var mapAccess = MemoryMappedFileRights.Read;

                    // Clients and services need to be able to read the map
                    var ntAccount = (NTAccount)securityIdentifier.Translate(typeof(NTAccount));
                    securityDescriptor.AddAccessRule(new AccessRule<MemoryMappedFileRights>(ntAccount, MemoryMappedFileRights.Read, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow));

                    // Local administrators are allowed to read the map
                    ntAccount = (NTAccount)new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).Translate(typeof(NTAccount));
                    // mapAccess is Read, so administrators get the same read access as
                    // authenticated users.
                    securityDescriptor.AddAccessRule(new AccessRule<MemoryMappedFileRights>(ntAccount, mapAccess, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow));

                    // We must always be able to re-open a map that we created
                    ntAccount = (NTAccount)new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount));
                    securityDescriptor.AddAccessRule(new AccessRule<MemoryMappedFileRights>(ntAccount, MemoryMappedFileRights.FullControl, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow));

                    // CreateOrOpen also succeeds when a map with this name already exists.
                    _MemoryMap = _IsFileBacked ? CreateFileBackedMap() : MemoryMappedFile.CreateOrOpen(MAP_NAME, MAP_SIZE, _IsServiceSide ? MemoryMappedFileAccess.ReadWrite : MemoryMappedFileAccess.Read, MemoryMappedFileOptions.None, securityDescriptor, HandleInheritability.None);

                    _MapExists = _MemoryMap != null;
                    return _MapExists;
                }
                catch (Exception exc)
                {
                    DisableMonitoring(exc);
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true if the map already exists
        /// Attempts to open an existing map if it is not already "open"
        /// </summary>
        private bool OpenExistingMap()
        {
            lock (_MapLock)
            {
                // The service creates the map rather than opening it, and a disabled monitor stops
                // trying.
                if (this._IsServiceSide || !_MonitoringIsEnabled)
                {
                    return false;
                }

                if (_MemoryMap != null)
                {
                    return true;
                }

                // Clients register for events during startup while the service may be starting...
                try
                {
                    // Clients only ever request read access.
                    _MemoryMap = _IsFileBacked ? OpenFileBackedMap() : MemoryMappedFile.OpenExisting(MAP_NAME, MemoryMappedFileRights.Read);
                    _MapExists = _MemoryMap != null;
                    return _MapExists;
                }
                catch (Exception)
                {
                    // A missing map and a denied open are both reported as not yet available;
                    // callers retry later.
                    return false;
                }
            }
        }

        private void WriteProgressItem<T>(T value, int offset)
        {
            if (!CanWrite())
            {
                return;
            }

            CreateSynchronizedView();

            try
            {
                // During self-update or chained-update states, progress writes are dropped and the
                // sequence is not advanced.
                if (!IsSelfOrChainedUpdate(CurrentServiceState))
                {
                    this.Write(value, offset);
                    // Each field write advances the progress sequence, so setting five fields
                    // gives five increments. A polling client may see only the last one.
                    UpdateProgressSequence();
                }
            }
            finally
            {
                CloseSynchronizedView();
            }

        }

        private bool ReadBool(int offset, ref bool value)
        {
            if(!CanRead())
            {
                return false;
            }

            // CreateSynchronizedView can throw a TimeoutException. The read then reports failure
            // and the caller keeps its default; the same holds for every Read method.
            try
            {
                CreateSynchronizedView();
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                _View.Position = offset;
                // Any nonzero byte reads as true.
                value = (_Br.ReadByte() != 0);
                return true;
            }
            catch (Exception exc)
            {
                _Logger.Debug(exc.Message, exc);
                return false;
            }
            finally
            {
                CloseSynchronizedView();
            }
        }
        private bool ReadInt32(int offset, ref int value)
        {
            if (!CanRead())
            {
                return false;
            }

            try
            {
                CreateSynchronizedView();
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                _View.Position = offset;
                value = _Br.ReadInt32();
                return true;
            }
            catch (Exception exc)
            {
                _Logger.Debug(exc.Message, exc);
                return false;
            }
            finally
            {
                CloseSynchronizedView();
            }
        }

        private bool ReadInt64(int offset, ref long value)
        {
            if (!CanRead())
            {
                return false;
            }

            try
            {
                CreateSynchronizedView();
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                _View.Position = offset;
                value = _Br.ReadInt64();
                return true;
            }
            catch (Exception exc)
            {
                _Logger.Debug(exc.Message, exc);
                return false;
            }
            finally
            {
                CloseSynchronizedView();
            }
        }

        private bool ReadFloat(int offset, ref float value)
        {
            if (!CanRead())
            {
                return false;
            }

            try
            {
                CreateSynchronizedView();
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                _View.Position = offset;
                value = _Br.ReadSingle();
                return true;
            }
            catch (Exception exc)
            {
                _Logger.Debug(exc.Message, exc);
                return false;
            }
            finally
            {
                CloseSynchronizedView();
            }
        }

        private bool ReadString(int offset, ref string value)
        {
            if (!CanRead())
            {
                return false;
            }

            try
            {
                CreateSynchronizedView();
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                _View.Position = offset;

                // A zero first byte marks an empty slot, and the caller's default stays in place.
                if (_Br.ReadByte() == 0)
                {
                    return false;
                }

                // The reader may hold data buffered from an earlier position in the same view, so
                // it is discarded after Position moves.
                _Sr.DiscardBufferedData();
                // Only the first line is returned; anything after a line break is not read.
                value = _Sr.ReadLine();
                return true;
            }
            catch (Exception exc)
            {
                _Logger.Debug(exc.Message, exc);
                return false;
            }
            finally
            {
                CloseSynchronizedView();
            }
        }


        /// <summary>
        /// Determines if the monitor can be written to...
        /// </summary>
        /// <returns></returns>
        private bool CanWrite()
        {
            if (!_MonitoringIsEnabled)
            {
                return false;
            }

            if (!_IsServiceSide)
            {
                _Logger.Error("Properties are not writable on the client side");
                return false;
            }

            return true;
        }

        public bool CanRead()
        {
            // On clients this lazily opens the map.
            if(!_MapExists && !OpenExistingMap())
            {
                return false;
            }

            // A monitor version of 0 means the service has not written the header yet, so every
            // read fails until it has.
            return (_MonitoringIsEnabled && MonitorVersion > 0);
        }

        #region event PubSub handling
        private void EventTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            bool lockTaken = false;
            // Waits at most 50 ms for the processing lock. If the lock is busy, the tick is
            // skipped and the timer rearmed.
            Monitor.TryEnter(_ProcessingLock, PROCESSING_LOCK_TIMEOUT, ref lockTaken);

            if (!lockTaken)
            {
                _Logger.Debug("Bypassing timer event because the monitor could not be acquired");

                if (!_Disposed && _MonitoringIsEnabled)
                {
                    _EventTimer?.Start();
                }

                return;
            }

            try
            {
                if (_Disposed || _EventTimer == null)
                {
                    _Logger.Warn("Attempted to handle a timer even after the service state monitor has been disposed");
                    return;
                }

                if (!_MonitoringIsEnabled)
                {
                    _Logger.Warn("Attempted to handle a time event after the service state monitor has been disabled");
                    return;
                }

                // Clients may be waiting for the service to create the map
                if (!_IsServiceSide && !_MapExists && !OpenExistingMap())
                {
                    // Clients wait for the map here; the finally block rearms the timer for the
                    // next try.
                    return;
                }

                if (MonitorVersion == 0)
                {
                    return;
                }

                ProcessEvents();
                // The poll interval is chosen again after each pass to follow the busy state.
                SetMonitorIntervalForState();
            }
            finally
            {
                Monitor.Exit(_ProcessingLock);

                // The timer is rearmed only while the monitor is live, so Dispose or a failure
                // stops polling.
                if (!_Disposed && _MonitoringIsEnabled)
                {
                    _EventTimer?.Start();
                }
            }
        }

        /// <summary>
        /// Detects changes in the map and raises the related events. Changes are collected while the view is held,
        /// then events are raised in this order: heartbeat, service available, state changed, operation started,
        /// progress changed, operation stopped and notifications
        /// </summary>
        public void ProcessEvents()
        {
            bool lockTaken = false;
            // Uses the same lock as the timer, so a direct call and a tick never process at once.
            // A caller that cannot get the lock within 50 ms returns without processing.
            Monitor.TryEnter(_ProcessingLock, PROCESSING_LOCK_TIMEOUT, ref lockTaken);

            if (!lockTaken)
            {
                _Logger.Debug("Bypassing event processing because the monitor could not be acquired");
                return;
            }

            try
            {
                // Ensure that the monitoring object wasn't disposed underfoot...
                if (_Disposed)
                {
                    _Logger.Warn("Attempted to process events after the service state monitor has been disposed");
                    return;
                }

                if (!_MonitoringIsEnabled)
                {
                    _Logger.Warn("Attempted to process events after the service state monitor has been disabled");
                    return;
                }

                if (!_MapExists)
                {
                    _Logger.Warn("Attempted to process events before the service state monitor has been initialized");
                    return;
                }

                ServiceStateChangedEventArgs serviceStateChanged = null;
                OperationProgressChangedEventArgs progressChangedData = null;
                HeatbeatEventArgs heartbeatData = null;
                NotificationEventArgs notificationData = null;
                string[] currentUserNames = null;
                string[] startOperationData = null;
                string[] stopOperationData = null;

                // Maintain lock time to a bare minimum
                CreateSynchronizedView();

                // All map reads for one pass happen under one held view and form one consistent
                // snapshot. Handlers run after the view is released, so they never hold the global
                // mutex.
                try
                {
                    // Get the current state
                    ServiceStates currentState = CurrentServiceState;
                    long currentTransitionSequence = TransitionSequence;

                    // The transition sequence has no baseline step, so the first pass after a
                    // reset always raises a state change. E.g. sequence 0 > -1 gives a change from
                    // _LastServiceState (Unavailable by default) to the current state.
                    if (currentTransitionSequence > _LastTransitionSequence)
                    {
                        serviceStateChanged = new ServiceStateChangedEventArgs(_LastServiceState, currentState, currentTransitionSequence, StateChangedTime, ScheduledAction);
                        _LastTransitionSequence = currentTransitionSequence;
                        _LastServiceState = currentState;
                    }

                    long currentHeartbeat = Heartbeat;

                    if (currentHeartbeat > _LastServiceHeartbeat)
                    {
                        // Heartbeats while stopped or starting are recorded but not raised.
                        if (!IsStopped(currentState) && !IsStarting(currentState))
                        {
                            heartbeatData = new HeatbeatEventArgs(currentHeartbeat);
                        }

                        _LastServiceHeartbeat = currentHeartbeat;
                    }

                    long currentStartOperationSequence = StartOperationSequence;

                    // The start, stop, notification and progress sequences only take a baseline on
                    // the first pass, so content from before the monitor started is not replayed.
                    if (_LastStartOperationSequence == NOT_SET)
                    {
                        _LastStartOperationSequence = currentStartOperationSequence;
                    }
                    else
                    {
                        if (currentStartOperationSequence > _LastStartOperationSequence)
                        {
                            _LastStartOperationSequence = currentStartOperationSequence;
                            string value = StartOperationContent;

                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                // Content that does not split into exactly two ';' parts raises no
                                // event, but the sequence is still taken.
                                startOperationData = ParseOperationParameters(value);
                            }
                        }
                    }

                    long currentStopOperationSequence = StopOperationSequence;

                    if (_LastStopOperationSequence == NOT_SET)
                    {
                        _LastStopOperationSequence = StopOperationSequence;
                    }
                    else
                    {
                        if (StopOperationSequence > _LastStopOperationSequence)
                        {
                            _LastStopOperationSequence = currentStopOperationSequence;
                            string value = StopOperationContent;

                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                stopOperationData = ParseOperationParameters(value);
                            }
                        }
                    }

                    long currentNotificationSequence = NotificationSequence;

                    if (_LastNotificationSequence == NOT_SET)
                    {
                        _LastNotificationSequence = currentNotificationSequence;
                    }
                    else
                    {

                        if (currentNotificationSequence > _LastNotificationSequence)
                        {
                            _LastNotificationSequence = currentNotificationSequence;
                            string value = NotificationContent;

                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                // Only the latest notification is in the map. Several sends
                                // between two polls surface as one event with the newest content.
                                notificationData = new NotificationEventArgs(currentNotificationSequence, value);
                            }
                        }
                    }

                    long currentProgressSequence = ProgressSequence;

                    if (_LastProgressSequence == NOT_SET)
                    {
                        _LastProgressSequence = currentProgressSequence;
                    }
                    else
                    {
                        if (currentProgressSequence > _LastProgressSequence)
                        {
                            // The args read the current fields, not the values at each
                            // intermediate sequence.
                            progressChangedData = BuildProgressChangedEventArgs(currentProgressSequence);
                            _LastProgressSequence = currentProgressSequence;
                        }
                    }

                    long currentUserNameSequence = UserNamesSequence;

                    // There is no baseline step here either; the first pass on a client loads the
                    // names.
                    if (currentUserNameSequence > _LastUserNamesSequence)
                    {
                        _LastUserNamesSequence = currentUserNameSequence;
                        currentUserNames = GetUpdatedUserNames();
                    }
                }
                finally
                {
                    CloseSynchronizedView();
                }

                if (currentUserNames != null)
                {
                    // The array is swapped in under the write lock, so UserNames readers see
                    // either the old or the new array.
                    _UserNamesLock.EnterWriteLock();
                    _UserNames = currentUserNames;
                    _UserNamesLock.ExitWriteLock();
                }

                if (heartbeatData != null)
                {
                    try
                    {
                        // Each handler call is isolated, so one throwing subscriber does not stop
                        // the later events.
                        HeartbeatEvent?.Invoke(this, heartbeatData);
                    }
                    catch (Exception exc)
                    {
                        _Logger.Error(exc.Message, exc);
                    }
                }

                if (serviceStateChanged != null)
                {
                    if (ServiceAvailableEvent != null)
                    {
                        // Fires only when entering Ready or Available from a state that is
                        // neither, so Ready to Available does not fire again.
                        if (serviceStateChanged.NewState == ServiceStates.Available || serviceStateChanged.NewState == ServiceStates.Ready)
                        {
                            if (serviceStateChanged.PriorState != ServiceStates.Available && serviceStateChanged.PriorState != ServiceStates.Ready)
                            {
                                try
                                {
                                    ServiceAvailableEvent(this, serviceStateChanged);
                                }
                                catch (Exception exc)
                                {
                                    _Logger.Error(exc.Message, exc);
                                }
                            }
                        }
                    }

                    try
                    {
                        StateChangedEvent?.Invoke(this, serviceStateChanged);
                    }
                    catch (Exception exc)
                    {
                        _Logger.Error(exc.Message, exc);
                    }
                }
                
                if (startOperationData != null)
                {
                    try
                    {
                        StartOperationEvent?.Invoke(this, startOperationData[OPERATION_ID_INDEX]);
                    }
                    catch (Exception exc)
                    {
                        _Logger.Error(exc.Message, exc);
                    }
                }

                if (progressChangedData != null)
                {
                    try
                    {
                        // Invoked under _ProgressEventLock so it does not interleave with the
                        // catch-up call in the add accessor.
                        lock (_ProgressEventLock)
                        {
                            _ProgressChangedEvent?.Invoke(this, progressChangedData);
                        }
                    }
                    catch (Exception exc)
                    {
                        _Logger.Error(exc.Message, exc);
                    }
                }

                if (stopOperationData != null)
                {
                    try
                    {
                        StopOperationEvent?.Invoke(this, stopOperationData[OPERATION_ID_INDEX]);
                    }
                    catch (Exception exc)
                    {
                        _Logger.Error(exc.Message, exc);
                    }
                }
                
                if (notificationData != null)
                {
                    try
                    {
                        NotificationEvent?.Invoke(this, notificationData);
                    }
                    catch (Exception exc)
                    {
                        _Logger.Error(exc.Message, exc);
                    }
                }
            }
            finally
            {
                Monitor.Exit(_ProcessingLock);
            }
        }

        private OperationProgressChangedEventArgs BuildProgressChangedEventArgs(long progressSequence)
        {
            // A missing operation ID is only logged and the args are built anyway. Each property
            // below is a separate nested read of the map.
            if (string.IsNullOrEmpty(OperationId))
            {
                _Logger.Warn("Null or empty operation ID was not expected");
            }

            return new OperationProgressChangedEventArgs(progressSequence, this.OperationId, this.OperationName, this.ProgressItemName, this.ProgressCurrentItem, this.ProgressTotalItems,
                                                             this.ProgressBytesDownlaoded, this.ProgressTotalBytesToDownlaod, this.ProgressStageCompletion, this.ProgressCompletion,
                                                             this.ProgressStage, this.BusyCategory, this.RemainingDuration, this.ProgressCompleted, this.ProgressFaulted,
                                                             this.ProgressCancelRequested, this.ProgressCanceled, this.ProgressItemId);
        }

        #endregion

        #region IDisposable Support

        public void Dispose()
        {
            // Lock around the processing since otherwise client side timers could attempt to process in the middle of a calling thread's dispose
            lock (_ProcessingLock)
            {
                // Dispose can run from both the owner and the finalizer; the flag makes the second
                // call a no-op.
                if (_Disposed)
                {
                    return; // Already handled
                }

                _Disposed = true;
                // Handlers are dropped first so nothing is raised during teardown.
                _ProgressChangedEvent = null;
                StateChangedEvent = null;
                ServiceAvailableEvent = null;
                HeartbeatEvent = null;
                NotificationEvent = null;
                StartOperationEvent = null;
                StopOperationEvent = null;

                if (_MonitoringIsEnabled)
                {
                    TimeSpan upTime = DateTime.UtcNow - _InstanceStartTime;

                    // Compute time spent in the processing code as a percent of total monitor usage; include a better conversion factor (100,000 instead of 100) to restore precision lost in (long) conversion
                    double impact = (_ExecutionTimer.ElapsedTicks * 100000.0) / (upTime.TotalMilliseconds * Stopwatch.Frequency);

                    // Impact is a percentage: ElapsedTicks / Frequency is seconds, and times
                    // 100000 over milliseconds gives percent. E.g. 2 s of work over 400000 ms
                    // gives 2 × 100000 / 400000 = 0.5 %.
                    _Logger.Info($"State monitoring instance total elapsed time = {upTime.ToString()}, Execution time = {_ExecutionTimer.ElapsedMilliseconds}mS, Overhead = {impact}%");
                }

                // With monitoring off, a timer tick already waiting on the lock skips its work.
                _MonitoringIsEnabled = false;

                _Logger.Debug("State monitoring disposed for application domain " + AppDomain.CurrentDomain.FriendlyName);

                _EventTimer?.Dispose();
                _EventTimer = null;
                _AccessLock?.Dispose();
                _ViewReferenceCount.Dispose();
                _MemoryMap?.Dispose();
                _MemoryMap = null;
                _MapExists = false;
                _UserNamesLock?.Dispose();
            }
        }

        ~ServiceStateMonitor()
        {
            Dispose();
        }
        #endregion

        #region monitor version 2 information

        public long ProgressSequence
        {
            get
            {
                long value = 0;
                ReadInt64(PROGRESS_SEQUENCE_OFFSET, ref value);
                return value;
            }
        }

        /// <summary>
        /// Utility method for clearing the progress state and ensuring that the back door update path remains the only valid path for progress information
        /// </summary>
        public void UpdateProgressSequence()
        {
            if (_IsServiceSide)
            {
                // Read, increment and write happen under one held view, so concurrent updaters
                // cannot lose an increment. On clients the call does nothing.
                CreateSynchronizedView();

                try
                {
                    long sequence = ProgressSequence;
                    sequence++;

                    this.Write(sequence, PROGRESS_SEQUENCE_OFFSET);
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }
        
        /// <summary>
        /// The name of the item the service is currently processing
        /// </summary>
        public string ProgressItemName
        {
            get
            {
                string itemName = string.Empty;
                ReadString(PROGRESS_ITEM_NAME_OFFSET, ref itemName);
                return itemName;
            }

            set
            {
                this.WriteProgressItem(value, PROGRESS_ITEM_NAME_OFFSET);
            }
        }
        
        /// <summary>
        /// The identifier of the item the service is currently processing
        /// </summary>
        public string ProgressItemId
        {
            get
            {
                string itemId = string.Empty;
                ReadString(PROGRESS_ITEM_ID_OFFSET, ref itemId);
                return itemId;
            }

            set
            {
                this.WriteProgressItem(value, PROGRESS_ITEM_ID_OFFSET);
            }
        }

        /// <summary>
        /// Indicates the current item being processed
        /// </summary>
        public int ProgressCurrentItem
        {
            get
            {
                int value = 0;
                ReadInt32(PROGRESS_CURRENT_ITEM_OFFSET, ref value);
                return value;
            }
            set
            {
                this.WriteProgressItem(value, PROGRESS_CURRENT_ITEM_OFFSET);
            }
        }

        /// <summary>
        /// The total number of items being processed (assuming this is not a single item activity)
        /// </summary>
        public int ProgressTotalItems
        {
            get
            {
                int value = 0;
                ReadInt32(PROGRESS_TOTAL_ITEMS_OFFSET, ref value);
                return value;
            }
            set
            {
                this.WriteProgressItem(value, PROGRESS_TOTAL_ITEMS_OFFSET);
            }
        }

        /// <summary>
        /// The percent complete with the entire activity
        /// </summary>
        public float ProgressCompletion
        {
            get
            {
                float value = 0;
                ReadFloat(PROGRESS_COMPLETION_OFFSET, ref value);
                return value;
            }
            set
            {
                this.WriteProgressItem(value, PROGRESS_COMPLETION_OFFSET);
            }
        }

        /// <summary>
        /// The completion percentage with the current stage
        /// </summary>
        public float ProgressStageCompletion
        {
            get
            {
                float value = 0;
                ReadFloat(PROGRESS_STAGE_COMPLETION_OFFSET, ref value);
                return value;
            }
            set
            {
                this.WriteProgressItem(value, PROGRESS_STAGE_COMPLETION_OFFSET);
            }
        }

        /// <summary>
        /// The amount of data downloaded in the current operation
        /// </summary>
        public long ProgressBytesDownlaoded
        {
            get
            {
                long value = 0;
                ReadInt64(PROGRESS_DOWNLOADED_BYTES_OFFSET, ref value);
                return value;
            }
            set
            {
                this.WriteProgressItem(value, PROGRESS_DOWNLOADED_BYTES_OFFSET);
            }
        }

        /// <summary>
        /// The total size of downloads that are being requested
        /// </summary>
        public long ProgressTotalBytesToDownlaod
        {
            get
            {
                long value = 0;
                ReadInt64(PROGRESS_TOTAL_BYTES_TO_DOWNLOAD_OFFSET, ref value);
                return value;
            }
            set
            {
                this.WriteProgressItem(value, PROGRESS_TOTAL_BYTES_TO_DOWNLOAD_OFFSET);
            }
        }


        /// <summary>
        /// The name of the stage the service is currently completing (overall completion handled by Completion)
        /// </summary>
        public string ProgressStage
        {
            get
            {
                string stageName = string.Empty;
                ReadString(PROGRESS_STAGE_OFFSET, ref stageName);
                return stageName;
            }

            set
            {
                this.WriteProgressItem(value, PROGRESS_STAGE_OFFSET);
            }
        }

        /// <summary>
        /// Is the operation being reported in the busy info marked as completed
        /// </summary>
        public bool ProgressCompleted
        {
            get
            {
                bool value = false;
                ReadBool(PROGRESS_COMPLETED_OFFSET, ref value);
                return value;
            }
            set
            {
                this.WriteProgressItem(value, PROGRESS_COMPLETED_OFFSET);
            }
        }

        /// <summary>
        /// Is the operation being reported in the busy info marked as faulted
        /// </summary>
        public bool ProgressFaulted
        {
            get
            {
                bool value = false;
                ReadBool(PROGRESS_FAULTED_OFFSET, ref value);
                return value;
            }
            set
            {
                this.WriteProgressItem(value, PROGRESS_FAULTED_OFFSET);
            }
        }

        /// <summary>
        /// Has the client requested that the operation being reported in the busy info be cancelled
        /// </summary>
        public bool ProgressCancelRequested
        {
            get
            {
                bool value = false;
                ReadBool(PROGRESS_CANCEL_REQUESTED_OFFSET, ref value);
                return value;
            }
            set
            {
                this.WriteProgressItem(value, PROGRESS_CANCEL_REQUESTED_OFFSET);
            }
        }

        /// <summary>
        /// Reports that the operation being reported in the busy info has been cancelled
        /// </summary>
        public bool ProgressCanceled
        {
            get
            {
                bool value = false;
                ReadBool(PROGRESS_CANCELED_OFFSET, ref value);
                return value;
            }
            set
            {
                this.WriteProgressItem(value, PROGRESS_CANCELED_OFFSET);
            }
        }

        /// <summary>
        /// Map the service state to a hint as to how far along the service is when blocked
        /// </summary>
        /// <param name="state">the blocked state</param>
        /// <returns>a progress hint value</returns>
        public static float GetBlockedProgress(ServiceStates state)
        {
            // States outside the self-update group, reboot and stopping included, get 0.1, the
            // same as SelfUpdate.
            float hint = 0.1f;

            switch (state)
            {
                case ServiceStates.SelfUpdate:
                    hint = 0.1f;
                    break;
                case ServiceStates.SelfUpdateRestartPending:
                    hint = 0.4f;
                    break;
                case ServiceStates.SelfUpdateStopping:
                    hint = 0.5f;
                    break;
                case ServiceStates.SelfUpdateStopped:
                    hint = 0.55f;
                    break;
                case ServiceStates.SelfUpdateRestarting:
                    hint = 0.6f;
                    break;
                case ServiceStates.ApplyPendingUpdates:
                    hint = 0.7f;
                    break;
            }

            return hint;
        }

        /// <summary>
        /// For informational purposes, this is the approach version number of this monitor implementation
        /// </summary>
        public int MonitorVersion
        {
            get
            {
                // Cached once non-zero. A client that reads 0 asks the map again on every call
                // until the service has written the header.
                if (_MonitorVersion == 0)
                {
                    if (_IsServiceSide)
                    {
                        // Client code won't be able to access the map during the initial stages of service start
                        _MonitorVersion = MONITOR_VERSION;
                    }
                    else
                    {
                        // Since client code doesn't write the version, make sure the map is loaded or assume that it is stale
                        try
                        {
                            CreateSynchronizedView();
                        }
                        catch (Exception)
                        {
                            // Only exceptions from CreateSynchronizedView map to 0; a failing read
                            // inside the try propagates to the caller.
                            return 0; // Cannot be completed yet; service may be starting up...
                        }

                        try
                        {
                            _View.Position = MONITOR_VERSION_OFFSET;
                            _MonitorVersion = _Br.ReadInt32();
                        }
                        finally
                        {
                            CloseSynchronizedView();
                        }
                    }
                }

                return _MonitorVersion;
            }
        }

        /// <summary>
        /// Identifies the version of the service states shared by the service with supporting clients
        /// </summary>
        public int ServiceStatesVersion
        {
            get
            {
                if (_ServiceStatesVersion == 0)
                {
                    if (_IsServiceSide)
                    {
                        _ServiceStatesVersion = SERVICE_STATES_VERSION;
                    }
                    else
                    {
                        // On clients, 0 from a failed read or an unwritten field is not cached and
                        // is read again next time.
                        ReadInt32(STATES_VERSION_OFFSET, ref _ServiceStatesVersion);
                    }
                }

                return _ServiceStatesVersion;
            }
        }
        #endregion

        #region read/write transition sequence/heartbeat information
        private int _MonitorVersion;
        private int _ServiceStatesVersion;

        /// <summary>
        /// Provides a way to identify when service state is updated;
        /// the value increases with each state transition
        /// </summary>
        public long TransitionSequence
        {
            get
            {
                long value = 0;
                ReadInt64(SEQUENCE_OFFSET, ref value);
                return value;
            }
            private set
            {
                // The setter is private; only the state setter advances the sequence.
                this.Write(value, SEQUENCE_OFFSET);
            }
        }

        /// <summary>
        /// A non-decreasing value that persists when the service has not changed its state
        /// </summary>
        public long Heartbeat
        {
            get
            {
                long value = 0;
                ReadInt64(HEARTBEAT_OFFSET, ref value);
                return value;
            }
        }

        /// <summary>
        /// Signal to clients that the service is still alive if there has been no state transition in a while
        /// </summary>
        public void SignalHeartbeat()
        {
            if (_IsServiceSide)
            {
                // Read, increment and write happen under one held view. Clients raise
                // HeartbeatEvent for each increase they observe.
                CreateSynchronizedView();

                try
                {
                    long beat = Heartbeat;
                    beat++;
                    this.Write(beat, HEARTBEAT_OFFSET);
                    _Logger.Debug(string.Format("{{v{0}}} HB #{1}", LoggingEvent.ServiceVersion, beat));
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }
        #endregion

        #region arbitrary notifications
        /// <summary>
        /// A sequence number for identifying new messages
        /// </summary>
        public long NotificationSequence
        {
            get
            {
                long value = 0;
                ReadInt64(NOTIFICATION_SEQUENCE_OFFSET, ref value);
                return value;
            }
        }

        /// <summary>
        /// Arbitrary service content that follows a header that the service and client(s) have previously negotiated...
        /// </summary>
        public string NotificationContent
        {
            get
            {
                string content = string.Empty;
                this.ReadString(NOTIFICATION_CONTENT_OFFSET, ref content);
                return content;
            }
        }

        /// <summary>
        /// Send a notification to clients - note that only the most recent notice is available from within the monitor
        /// </summary>
        /// <param name="content">the content to send</param>
        public void SendNotification(string content)
        {
            if (_IsServiceSide)
            {
                // The limit is 1024 / 2 - 4 = 508 characters. Longer content is dropped with an
                // error, not truncated.
                if (content.Length > MAX_STRING_LENGTH)
                {
                    _Logger.Error($"The notification {content} was not sent because it was longer than the maximum {MAX_STRING_LENGTH} characters");
                    return;
                }

                CreateSynchronizedView();

                try
                {
                    // Content is written before the sequence is advanced.
                    this.Write(content, NOTIFICATION_CONTENT_OFFSET);
                    long sequence = NotificationSequence;
                    sequence++;
                    this.Write(sequence, NOTIFICATION_SEQUENCE_OFFSET);
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }
        #endregion

        #region operation notification support
        /// <summary>
        /// A sequence number for identifying new messages
        /// </summary>
        public long StartOperationSequence
        {
            get
            {
                long value = 0;
                ReadInt64(START_OPERATION_SEQUENCE_OFFSET, ref value);
                return value;
            }
        }

        /// <summary>
        /// Content for start operation events
        /// </summary>
        public string StartOperationContent
        {
            get
            {
                string content = string.Empty;
                this.ReadString(START_OPERATION_CONTENT_OFFSET, ref content);
                return content;
            }
        }

        /// <summary>
        /// Send a notification to clients indicating that an operation has started
        /// </summary>
        /// <param name="operationId">the operation that is starting</param>
        /// <param name="operationName">the name of the operation</param>
        public void SendOperationStartNotification(Guid operationId, string operationName)
        {
            if (_IsServiceSide)
            {
                CreateSynchronizedView();

                try
                {
                    // Clear any progress fields
                    this.Write(false, PROGRESS_COMPLETED_OFFSET);
                    this.Write(false, PROGRESS_FAULTED_OFFSET);
                    this.Write(false, PROGRESS_CANCEL_REQUESTED_OFFSET);
                    this.Write(false, PROGRESS_CANCELED_OFFSET);
                    this.Write(string.Empty, PROGRESS_ITEM_NAME_OFFSET);

                    // Content is "id;name". An operation name containing ';' splits into more than
                    // two parts, and clients then see no start event and a null OperationId.
                    this.Write(string.Format("{0};{1}", operationId, operationName), START_OPERATION_CONTENT_OFFSET);
                    long sequence = StartOperationSequence;
                    sequence++;
                    // The sequence is advanced last, so clients that see the new sequence also see
                    // the cleared progress fields and the new content.
                    this.Write(sequence, START_OPERATION_SEQUENCE_OFFSET);
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }

        /// <summary>
        /// A sequence number for identifying new messages
        /// </summary>
        public long StopOperationSequence
        {
            get
            {
                long value = 0;
                ReadInt64(STOP_OPERATION_SEQUENCE_OFFSET, ref value);
                return value;
            }
        }

        /// <summary>
        /// Content for stop operation events
        /// </summary>
        public string StopOperationContent
        {
            get
            {
                string content = string.Empty;
                this.ReadString(STOP_OPERATION_CONTENT_OFFSET, ref content);
                return content;
            }
        }

        /// <summary>
        /// Send a notification to clients indicating that an operation has ended
        /// </summary>
        public void SendOperationStopNotification(Guid operationId, string operationName)
        {
            if (_IsServiceSide)
            {
                CreateSynchronizedView();

                try
                {
                    // Same "id;name" format and ';' rule as the start notification.
                    this.Write(string.Format("{0};{1}", operationId, operationName), STOP_OPERATION_CONTENT_OFFSET);

                    long sequence = StopOperationSequence;
                    sequence++;
                    this.Write(sequence, STOP_OPERATION_SEQUENCE_OFFSET);
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }

        public bool ScheduledAction
        {
            get
            {
                var actionIsScheduled = false;

                ReadBool(SCHEDULED_ACTION_OFFSET, ref actionIsScheduled);
                return actionIsScheduled;
            }
            set
            {
                this.Write(value, SCHEDULED_ACTION_OFFSET);
            }
        }

        private string[] ParseOperationParameters(string parameterString)
        {
            if (string.IsNullOrWhiteSpace(parameterString))
            {
                return null;
            }
            else
            {
                string[] parameters = parameterString.Split(new[] { ';' });

                // Returns exactly two parts or null; callers index 0 and 1 without further checks.
                if (parameters.Length == 2)
                {
                    return parameters;
                }
            }

            return null;
        }

        /// <summary>
        /// If there is an operation defined then return the operation ID; otherwise null
        /// </summary>
        public string OperationId
        {
            get
            {
                var content = StartOperationContent;

                if (string.IsNullOrWhiteSpace(content))
                {
                    return null;
                }
                else
                {
                    var parameters = ParseOperationParameters(content);

                    if (parameters == null)
                    {
                        return null;
                    }
                    else
                    {
                        return parameters[OPERATION_ID_INDEX];
                    }
                }
            }
        }

        /// <summary>
        /// If there is an operation defined then return the operation name; otherwise null
        /// </summary>
        public string OperationName
        {
            get
            {
                var content = StartOperationContent;

                if (string.IsNullOrWhiteSpace(content))
                {
                    return null;
                }
                else
                {
                    var parameters = ParseOperationParameters(content);

                    return parameters?[OPERATION_NAME_INDEX];
                }
            }
        }
        #endregion

        #region client user names tracking
        /// <summary>
        /// A sequence number for identifying user names
        /// </summary>
        private long UserNamesSequence
        {
            get
            {
                long value = 0;
                ReadInt64(USERNAMES_SEQUENCE_OFFSET, ref value);
                return value;
            }
        }
        
        private string[] GetUpdatedUserNames()
        {
            if (!_IsServiceSide)
            {
                string content = string.Empty;
                // An empty slot leaves content empty, and Split then returns one empty name rather
                // than an empty array.
                ReadString(USER_NAMES_OFFSET, ref content);
                return content.Split(new[] { ';' });
            }

            return null;
        }

        /// <summary>
        /// The user names shared by the service with clients
        /// </summary>
        public string[] UserNames
        {
            get
            {
                if (this._IsServiceSide)
                {
                    // The service side never keeps the list and always gets null.
                    return null;
                }
                
                _UserNamesLock.EnterReadLock();
                
                try
                {
                    // Stays null until the first ProcessEvents pass has loaded the names.
                    return _UserNames;
                }
                finally 
                {
                    _UserNamesLock.ExitReadLock(); 
                }
            }
            set
            {
                // A null array throws ArgumentNullException; a null element joins as an empty
                // name.
                string content = string.Join(";", value);

                if (content.Length > MAX_STRING_LENGTH)
                {
                    // Content is cut to 508 characters, then back to the last ';' so no partial
                    // name is stored; e.g. a cut inside the fourth name keeps the first three. A
                    // first name longer than the limit leaves no ';' to fall back to and is stored
                    // cut at 508.
                    content = content.Substring(0, MAX_STRING_LENGTH);

                    // Truncate at the previous user to avoid returning an invalid name or partial user list...
                    int lastDividerIndex = content.LastIndexOf(';');

                    if (lastDividerIndex > 0)
                    {
                        content = content.Substring(0, lastDividerIndex);
                    }
                }

                this.Write(content, USER_NAMES_OFFSET);

                // Update the shared sequence number for monitors to know that they should check for user name updates in this map
                long sequence = UserNamesSequence;
                sequence++;
                // The sequence is advanced after the content, so clients reload the names on their
                // next pass.
                this.Write(sequence, USERNAMES_SEQUENCE_OFFSET);
            }
        }
        #endregion
    }
}
