using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// The updates that wait to be installed after a reboot (multi-step installs), kept in a file of the service's
    /// data folder so that they survive the reboot and the service restart.
    /// </summary>
    internal static class PersistentPendingInstallUpdate
    {
        private static readonly object _Sync = new object();

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PersistentPendingInstallUpdate));

        /// <summary>Gets the file that holds the list.</summary>
        public static string FilePath => Path.Combine(FilePathUtility.UpdateServiceFullPath, "PendingInstallUpdates.xml");

        /// <summary>Gets a value indicating whether no update is pending.</summary>
        public static bool IsEmpty => Load().Count == 0;

        /// <summary>Gets the pending updates.</summary>
        /// <returns>The pending updates.</returns>
        public static PendingInstallUpdatesData Get()
        {
            return new PendingInstallUpdatesData(Load());
        }

        /// <summary>Adds updates to the pending list (an update already there is replaced).</summary>
        /// <param name="updates">The updates.</param>
        public static void Add(List<TorritixUpdatePackageInfo> updates)
        {
            lock (_Sync)
            {
                var list = Load().Where(item => updates.All(update => update.ReleaseId != item.ReleaseId)).ToList();
                list.AddRange(updates);
                Save(list);
            }
        }

        /// <summary>Removes updates from the pending list.</summary>
        /// <param name="updates">The updates.</param>
        public static void Remove(List<TorritixUpdatePackageInfo> updates)
        {
            lock (_Sync)
            {
                var list = Load();
                int removed = list.RemoveAll(item => updates.Any(update => update.ReleaseId == item.ReleaseId));
                if (removed > 0)
                {
                    Save(list);
                }
            }
        }

        private static List<TorritixUpdatePackageInfo> Load()
        {
            lock (_Sync)
            {
                if (!File.Exists(FilePath))
                {
                    return new List<TorritixUpdatePackageInfo>();
                }

                try
                {
                    using (var stream = File.OpenRead(FilePath))
                    {
                        return (List<TorritixUpdatePackageInfo>)new DataContractSerializer(typeof(List<TorritixUpdatePackageInfo>)).ReadObject(stream);
                    }
                }
                catch (Exception ex) when (ex is SerializationException || ex is IOException)
                {
                    _Logger.Error("Unable to read the pending install list", ex);
                    return new List<TorritixUpdatePackageInfo>();
                }
            }
        }

        private static void Save(List<TorritixUpdatePackageInfo> list)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (var stream = File.Create(FilePath))
            {
                new DataContractSerializer(typeof(List<TorritixUpdatePackageInfo>)).WriteObject(stream, list);
            }
        }
    }
}
