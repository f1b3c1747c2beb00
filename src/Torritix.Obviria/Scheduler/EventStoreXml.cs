using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// Keeps the scheduled events in an XML file in the scheduler's data folder and watches that file
    /// for changes made by others
    /// </summary>
    public class EventStoreXml : IEventStore
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(EventStoreXml));

        /// <summary>
        /// The name of the data file in the data folder
        /// </summary>
        private const string DATA_FILE_NAME = "TorritixScheduler.xml";

        /// <summary>
        /// Built once and shared; constructing an XmlSerializer generates serialization code, which
        /// is costly.
        /// </summary>
        private static readonly XmlSerializer _Serializer = new XmlSerializer(typeof(TorritixSchedulerXml));

        /// <summary>
        /// Guards the file write together with _KnownWriteTime, so the watcher never sees the new
        /// write time before it is recorded.
        /// </summary>
        private readonly object _WriteTimeLock = new object();

        private readonly string _DataPath;

        private readonly string _DataFile;

        /// <summary>
        /// The write time of the data file as this store last wrote or saw it, to tell others' changes from its own
        /// </summary>
        private DateTime _KnownWriteTime;

        private FileSystemWatcher _FileWatcher;

        /// <summary>
        /// Raised when another process or store changed the data file
        /// </summary>
        public event EventHandler DataModified;

        /// <summary>
        /// Creates a store over the data file in the given folder
        /// </summary>
        /// <param name="dataPath">the data folder</param>
        public EventStoreXml(string dataPath)
        {
            _DataPath = dataPath;
            _DataFile = Path.Combine(dataPath, DATA_FILE_NAME);
        }

        /// <summary>
        /// Moves the data file from an old data folder to a new one, unless the new one already has one
        /// </summary>
        /// <param name="oldPath">the old data folder</param>
        /// <param name="newPath">the new data folder</param>
        /// <returns>true when the file was moved</returns>
        public static bool MoveDataFromOldLocation(string oldPath, string newPath)
        {
            string oldFile = Path.Combine(oldPath, DATA_FILE_NAME);
            string newFile = Path.Combine(newPath, DATA_FILE_NAME);

            try
            {
                // Never overwrites an existing file in the new folder, and a missing old file is
                // not an error.
                if (!File.Exists(oldFile) || File.Exists(newFile))
                {
                    return false;
                }

                Directory.CreateDirectory(newPath);
                File.Move(oldFile, newFile);
                _Logger.Info($"Moved the scheduler data from {oldFile} to {newFile}");
                return true;
            }
            catch (Exception exception)
            {
                _Logger.Error($"Unable to move the scheduler data from {oldFile} to {newFile}", exception);
                return false;
            }
        }

        /// <summary>
        /// Loads the stored events; when there is no data file yet, stores the given events in a new one
        /// </summary>
        /// <param name="events">the events held now</param>
        /// <returns>the stored events, or the given ones when the file could not be read</returns>
        public List<IScheduledEvent> LoadOrCreate(List<IScheduledEvent> events)
        {
            // First run: the file is created from the events held in memory.
            if (!File.Exists(_DataFile))
            {
                Save(events);
                return events;
            }

            try
            {
                TorritixSchedulerXml data;

                lock (_WriteTimeLock)
                {
                    using (FileStream stream = File.OpenRead(_DataFile))
                    {
                        data = (TorritixSchedulerXml)_Serializer.Deserialize(stream);
                    }

                    // Recorded right after reading, so a watcher event carrying this same write
                    // time is ignored.
                    _KnownWriteTime = File.GetLastWriteTimeUtc(_DataFile);
                }

                // A file with no event list deserializes it as null and yields an empty list.
                return (data.EventList ?? new List<EventNode>()).Select(ToScheduledEvent).ToList();
            }
            catch (Exception exception)
            {
                _Logger.Error($"Unable to load the scheduled events from {_DataFile}", exception);
                // The file is left as it is, and the caller keeps its in-memory events.
                return events;
            }
        }

        /// <summary>
        /// Writes the events to the data file (through a temporary file, so that readers never see half a file)
        /// </summary>
        /// <param name="events">the events to store</param>
        public void Save(List<IScheduledEvent> events)
        {
            var data = new TorritixSchedulerXml { EventList = events.Select(ToEventNode).ToList() };
            // The temporary file sits beside the data file, so Replace and Move stay on one
            // volume.
            string tempFile = _DataFile + ".tmp";

            lock (_WriteTimeLock)
            {
                Directory.CreateDirectory(_DataPath);

                using (FileStream stream = File.Create(tempFile))
                {
                    _Serializer.Serialize(stream, data);
                }

                if (File.Exists(_DataFile))
                {
                    // File.Replace needs the target to exist, so Move is used for the first save.
                    // The null argument means no backup file is kept.
                    File.Replace(tempFile, _DataFile, null);
                }
                else
                {
                    File.Move(tempFile, _DataFile);
                }
                // Recorded under the lock, so the watcher events caused by this save are
                // recognised as our own.
                _KnownWriteTime = File.GetLastWriteTimeUtc(_DataFile);
            }
        }

        /// <summary>
        /// Watches the data file and raises DataModified when someone else changes it
        /// </summary>
        public void SetFileWatcher()
        {
            // Calling this again replaces the earlier watcher instead of adding a second one.
            _FileWatcher?.Dispose();
            Directory.CreateDirectory(_DataPath);

            // Renamed and Created are watched as well, because a save by another store lands
            // through Replace or Move, not a plain write.
            _FileWatcher = new FileSystemWatcher(_DataPath, DATA_FILE_NAME)
            {
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size
            };

            _FileWatcher.Changed += FileWatcher_Changed;
            _FileWatcher.Created += FileWatcher_Changed;
            _FileWatcher.Renamed += FileWatcher_Changed;
            _FileWatcher.EnableRaisingEvents = true;
        }

        private void FileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            lock (_WriteTimeLock)
            {
                // Equal write times mean this store's own save or a change already seen, so no
                // event is raised.
                DateTime writeTime = File.GetLastWriteTimeUtc(_DataFile);

                if (!File.Exists(_DataFile) || writeTime == _KnownWriteTime)
                {
                    return;
                }

                _KnownWriteTime = writeTime;
            }

            // Raised after the lock is released, so handlers that load or save do not run while
            // holding it.
            _Logger.Debug($"The scheduler data file {_DataFile} was changed");
            DataModified?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops watching the data file
        /// </summary>
        public void Dispose()
        {
            _FileWatcher?.Dispose();
            _FileWatcher = null;
        }

        /// <summary>
        /// Only whole hours, minutes and seconds are stored: 08:30:15.500 comes back as 08:30:15.
        /// </summary>
        private static EventNode ToEventNode(IScheduledEvent scheduledEvent)
        {
            return new EventNode
            {
                AppID = scheduledEvent.AppID,
                EventID = scheduledEvent.EventID,
                Hour = scheduledEvent.TimeOfDay.Hours,
                Minute = scheduledEvent.TimeOfDay.Minutes,
                Second = scheduledEvent.TimeOfDay.Seconds,
                RecurrenceType = scheduledEvent.RecurrenceType,
                ExactTime = scheduledEvent.ExactTime,
                DayInterval = scheduledEvent.DayInterval,
                Day = scheduledEvent.Day,
                DayOfWeek = scheduledEvent.DayOfWeek,
                CreateTime = scheduledEvent.CreatedTime,
                LastTriggeredTime = scheduledEvent.LastTriggeredTime
            };
        }

        private static IScheduledEvent ToScheduledEvent(EventNode node)
        {
            // The recurrence type and exact time go first: a one-time event keeps its time of day in its exact time
            return new ScheduledEvent
            {
                AppID = node.AppID,
                EventID = node.EventID,
                RecurrenceType = node.RecurrenceType,
                ExactTime = node.ExactTime,
                TimeOfDay = new TimeSpan(node.Hour, node.Minute, node.Second),
                DayInterval = node.DayInterval,
                Day = node.Day,
                DayOfWeek = node.DayOfWeek,
                CreatedTime = node.CreateTime,
                LastTriggeredTime = node.LastTriggeredTime
            };
        }
    }
}
