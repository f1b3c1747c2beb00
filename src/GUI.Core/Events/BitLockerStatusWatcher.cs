using System;
using System.Threading;
using Torritix.App.Core.Utilities;
using Torritix.Obviria.Logger;

namespace Torritix.GUI.Core.Events
{
    /// <summary>
    /// Watches the BitLocker status of the operating system volumes while updates that depend on it are offered:
    /// between <see cref="StartWatcher"/> and <see cref="StopWatcher"/> it polls the status on a thread of its own
    /// and calls its handler each time the status (an encryption or decryption in progress, or BitLocker on) changes.
    /// </summary>
    public sealed class BitLockerStatusWatcher : IDisposable
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(BitLockerStatusWatcher));

        /// <summary>
        /// How often the status is read.
        /// </summary>
        private static readonly TimeSpan POLL_INTERVAL = TimeSpan.FromSeconds(5);

        private static volatile bool _AppExit;

        private readonly OnBitLockerStatusChangedEventHandler _Handler;
        private readonly object _Lock = new object();
        private ManualResetEvent _Stop;
        private Thread _Thread;

        /// <summary>
        /// Creates a watcher.
        /// </summary>
        /// <param name="handler">Called (on the watcher's thread) when the status changes.</param>
        public BitLockerStatusWatcher(OnBitLockerStatusChangedEventHandler handler)
        {
            _Handler = handler ?? throw new ArgumentNullException(nameof(handler));
        }

        /// <summary>
        /// Set when the application exits: every watcher stops at its next poll.
        /// </summary>
        public static bool AppExit
        {
            get { return _AppExit; }
            set { _AppExit = value; }
        }

        /// <summary>
        /// Starts watching (again) from a known status.
        /// </summary>
        /// <param name="isBitLockerOperationInProgress">True if an encryption or decryption is in progress now.</param>
        /// <param name="isBitLockerEnabled">True if BitLocker is on now.</param>
        public void StartWatcher(bool isBitLockerOperationInProgress, bool isBitLockerEnabled)
        {
            lock (_Lock)
            {
                StopWatcher();
                if (AppExit)
                {
                    return;
                }

                var stop = new ManualResetEvent(false);
                _Stop = stop;
                _Thread = new Thread(() => Watch(stop, isBitLockerOperationInProgress, isBitLockerEnabled))
                {
                    IsBackground = true,
                    Name = "BitLocker status watcher",
                };
                _Thread.Start();
            }
        }

        /// <summary>
        /// Stops watching.
        /// </summary>
        public void StopWatcher()
        {
            lock (_Lock)
            {
                if (_Stop == null)
                {
                    return;
                }

                _Stop.Set();
                if (_Thread != Thread.CurrentThread)
                {
                    _Thread.Join();
                    _Stop.Dispose();
                }
                _Stop = null;
                _Thread = null;
            }
        }

        /// <summary>
        /// Stops watching.
        /// </summary>
        public void Dispose()
        {
            StopWatcher();
        }

        private void Watch(ManualResetEvent stop, bool operationInProgress, bool enabled)
        {
            while (!stop.WaitOne(POLL_INTERVAL) && !AppExit)
            {
                try
                {
                    bool nowInProgress = BitLocker.IsBitLockerOperationInProgress();
                    bool nowEnabled = BitLocker.IsBitLockerEnabled();
                    if (nowInProgress == operationInProgress && nowEnabled == enabled)
                    {
                        continue;
                    }

                    _Logger.Info($"BitLocker status changed: operation in progress {nowInProgress}, enabled {nowEnabled}");
                    operationInProgress = nowInProgress;
                    enabled = nowEnabled;
                    _Handler();
                }
                catch (Exception e)
                {
                    _Logger.Error("Unable to read the BitLocker status", e);
                }
            }
        }
    }
}
