using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// Keeps the scheduled events where they outlive the process
    /// </summary>
    public interface IEventStore : IDisposable
    {
        /// <summary>
        /// Raised when the stored events were changed by someone else
        /// </summary>
        event EventHandler DataModified;

        /// <summary>
        /// Loads the stored events; when nothing is stored yet, stores the given events
        /// </summary>
        /// <param name="events">the events held now</param>
        /// <returns>the stored events, or the given ones when nothing could be loaded</returns>
        List<IScheduledEvent> LoadOrCreate(List<IScheduledEvent> events);

        /// <summary>
        /// Stores the events, replacing those stored before
        /// </summary>
        /// <param name="events">the events to store</param>
        void Save(List<IScheduledEvent> events);

        /// <summary>
        /// Starts watching the store for changes made by someone else
        /// </summary>
        void SetFileWatcher();
    }
}
