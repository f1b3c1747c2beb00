// Stand-in for the computer the program runs on: reads and writes the stand-in machine file (machine.xml), which
// describes the simulated computer (system ID, manufacturer, model, BIOS, OS, devices and their versions, power,
// BitLocker volumes, TPM, restore points, reboots). Every stand-in in stubs/ that acts on "the machine" uses this
// class, so that they all see one machine; nothing here touches the real computer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Torritix.Stubs.Machine
{
    /// <summary>
    /// The stand-in machine file: an XML document whose sections describe the simulated computer.
    /// The path comes from the environment variable <see cref="PathVariable"/>; without it, machine.xml beside this assembly.
    /// </summary>
    public sealed class MachineFile
    {
        /// <summary>
        /// The environment variable that names the machine file.
        /// </summary>
        public const string PathVariable = "TORRITIX_MACHINE";

        private static readonly TimeSpan _LockTimeout = TimeSpan.FromSeconds(10);

        private MachineFile(string filePath, XDocument document)
        {
            FilePath = filePath;
            Document = document;
        }

        /// <summary>
        /// Gets the path of the machine file used when none is given.
        /// </summary>
        public static string DefaultPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(PathVariable);
                return string.IsNullOrEmpty(path)
                    ? Path.Combine(Path.GetDirectoryName(typeof(MachineFile).Assembly.Location), "machine.xml")
                    : path;
            }
        }

        /// <summary>
        /// Gets the path this machine was read from.
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// Gets the machine document.
        /// </summary>
        public XDocument Document { get; }

        /// <summary>
        /// Gets the root element, &lt;Machine&gt;.
        /// </summary>
        public XElement Root => Document.Root;

        /// <summary>
        /// Gets the number of reboots the machine has recorded.
        /// </summary>
        public int RebootCount => (int?)Root.Element("Reboots")?.Attribute("Count") ?? 0;

        /// <summary>
        /// Reads the machine file.
        /// </summary>
        /// <param name="path">The machine file; null for <see cref="DefaultPath"/>.</param>
        /// <returns>The machine as it is now.</returns>
        public static MachineFile Load(string path = null)
        {
            path = path ?? DefaultPath;
            using (Lock(path))
            {
                return new MachineFile(path, XDocument.Load(path));
            }
        }

        /// <summary>
        /// Changes the machine: reads the file, runs <paramref name="change"/> and writes the file back, while no other
        /// process or thread changes it.
        /// </summary>
        /// <typeparam name="T">The result type.</typeparam>
        /// <param name="change">What to do with the machine.</param>
        /// <param name="path">The machine file; null for <see cref="DefaultPath"/>.</param>
        /// <returns>The result of <paramref name="change"/>.</returns>
        public static T Change<T>(Func<MachineFile, T> change, string path = null)
        {
            path = path ?? DefaultPath;
            using (Lock(path))
            {
                var machine = new MachineFile(path, XDocument.Load(path));
                T result = change(machine);
                machine.Document.Save(path);
                return result;
            }
        }

        /// <summary>
        /// Gets the items of a list section such as Volumes, Devices or RestorePoints.
        /// </summary>
        /// <param name="listName">The section name.</param>
        /// <returns>The item elements; none if the section is missing.</returns>
        public IEnumerable<XElement> Items(string listName)
        {
            return Root.Element(listName)?.Elements() ?? Enumerable.Empty<XElement>();
        }

        /// <summary>
        /// Adds an entry to the machine's log section.
        /// </summary>
        /// <param name="action">What happened to the machine.</param>
        public void Log(string action)
        {
            Section("Log").Add(new XElement("Entry", new XAttribute("Time", Now()), action));
        }

        /// <summary>
        /// Reboots the simulated machine: counts and logs the reboot, sets the OS boot time to now and resumes the
        /// BitLocker protection whose suspension ends with this reboot.
        /// </summary>
        /// <param name="requestedBy">Who asked for the reboot (for the log).</param>
        public void Reboot(string requestedBy)
        {
            string now = Now();
            XElement reboots = Section("Reboots");
            reboots.SetAttributeValue("Count", RebootCount + 1);
            reboots.Add(new XElement("Reboot", new XAttribute("Time", now), new XAttribute("RequestedBy", requestedBy)));
            Root.Element("OperatingSystem")?.SetAttributeValue("LastBootUpTime", now);

            foreach (XElement bitLocker in Items("Volumes").Select(volume => volume.Element("BitLocker")).Where(b => b != null))
            {
                int? suspendedReboots = (int?)bitLocker.Attribute("SuspendedReboots");
                if (suspendedReboots.HasValue && suspendedReboots.Value > 0)
                {
                    if (suspendedReboots.Value == 1)
                    {
                        bitLocker.SetAttributeValue("SuspendedReboots", null);
                        bitLocker.SetAttributeValue("ProtectionStatus", 1);
                    }
                    else
                    {
                        bitLocker.SetAttributeValue("SuspendedReboots", suspendedReboots.Value - 1);
                    }
                }
            }
            Log("Reboot requested by " + requestedBy);
        }

        /// <summary>
        /// Gets the current time as the machine file writes times (ISO 8601, UTC).
        /// </summary>
        /// <returns>The time text.</returns>
        public static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        }

        private XElement Section(string name)
        {
            XElement section = Root.Element(name);
            if (section == null)
            {
                section = new XElement(name);
                Root.Add(section);
            }
            return section;
        }

        /// <summary>
        /// Takes the machine file's lock (a lock file beside it, created exclusively, so it holds across processes).
        /// </summary>
        private static IDisposable Lock(string path)
        {
            string lockPath = path + ".lock";
            DateTime deadline = DateTime.UtcNow + _LockTimeout;
            while (true)
            {
                try
                {
                    var stream = new FileStream(lockPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose);
                    return new LockFile(stream);
                }
                catch (IOException) when (DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(20);
                }
                catch (IOException) when (File.Exists(lockPath) && File.GetLastWriteTimeUtc(lockPath) < DateTime.UtcNow - _LockTimeout)
                {
                    // Left behind by a process that ended while holding it.
                    File.Delete(lockPath);
                    deadline = DateTime.UtcNow + _LockTimeout;
                }
            }
        }

        private sealed class LockFile : IDisposable
        {
            private readonly FileStream _Stream;

            public LockFile(FileStream stream)
            {
                _Stream = stream;
            }

            /// <summary>
            /// Releases the lock; the lock file goes with its stream (DeleteOnClose).
            /// </summary>
            public void Dispose()
            {
                _Stream.Dispose();
            }
        }
    }
}
