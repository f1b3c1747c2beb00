using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Torritix.Obviria.Logger.Appender
{
    /// <summary>
    /// Appends the events to a text file, creating its folder when needed.
    /// </summary>
    public class FileAppender : LogAppender
    {
        /// <summary>The path of the log file.</summary>
        public string File { get; set; }

        /// <summary>How the file is shared with other writers; <see cref="ExclusiveLock"/> when none is set.</summary>
        public LockingModelBase LockingModel { get; set; } = new ExclusiveLock();

        /// <inheritdoc />
        protected override void Append(string text)
        {
            if (string.IsNullOrEmpty(File))
            {
                return;
            }
            LockingModel.Write(File, text + Environment.NewLine);
        }

        /// <inheritdoc />
        public override void Close() => LockingModel.Close();

        /// <summary>How a file appender opens and shares its file.</summary>
        public abstract class LockingModelBase
        {
            /// <summary>Appends the text to the file.</summary>
            public abstract void Write(string path, string text);

            /// <summary>Releases the file.</summary>
            public virtual void Close()
            {
            }

            /// <summary>Opens the file for appending, creating it and its folder when needed.</summary>
            protected static FileStream OpenAppend(string path)
            {
                var folder = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                return new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            }
        }

        /// <summary>Keeps the file open for this appender until it is closed.</summary>
        public class ExclusiveLock : LockingModelBase
        {
            private FileStream _Stream;
            private string _Path;

            /// <inheritdoc />
            public override void Write(string path, string text)
            {
                if (_Stream == null || _Path != path)
                {
                    Close();
                    _Stream = OpenAppend(path);
                    _Path = path;
                }
                var bytes = Encoding.UTF8.GetBytes(text);
                _Stream.Write(bytes, 0, bytes.Length);
                _Stream.Flush();
            }

            /// <inheritdoc />
            public override void Close()
            {
                _Stream?.Dispose();
                _Stream = null;
            }
        }

        /// <summary>
        /// Opens the file for each write under a mutex named after the file, so that several processes can
        /// write one log.
        /// </summary>
        public class InterProcessLock : LockingModelBase
        {
            /// <inheritdoc />
            public override void Write(string path, string text)
            {
                var name = "Torritix.Log." + Path.GetFullPath(path).ToLowerInvariant().GetHashCode().ToString("X8");
                using (var mutex = new Mutex(false, name))
                {
                    var owned = false;
                    try
                    {
                        try
                        {
                            owned = mutex.WaitOne(TimeSpan.FromSeconds(5));
                        }
                        catch (AbandonedMutexException)
                        {
                            owned = true;
                        }
                        using (var stream = OpenAppend(path))
                        {
                            var bytes = Encoding.UTF8.GetBytes(text);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                    finally
                    {
                        if (owned)
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                }
            }
        }
    }
}
