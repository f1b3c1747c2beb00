using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// The service's memory of past installs and of ISV locks, kept in <see cref="FilePathName"/>:
    /// an update installed before is reported as installed, one that failed is not offered again, and drivers
    /// locked by an ISV install are not updated by the PDK catalog.
    /// </summary>
    internal static class IgnoreList
    {
        private const string ELM_ROOT = "IgnoreList";
        private const string ELM_UPDATE = "Update";
        private const string ELM_ISV_LOCK = "IsvLock";
        private const string ATTR_RELEASE_ID = "releaseID";
        private const string ATTR_SUCCEEDED = "succeeded";
        private const string ATTR_TIME = "time";
        private const string ATTR_DETAILS = "details";
        private const string ATTR_COMPONENT_ID = "componentID";
        private const string ATTR_NAME = "name";

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(IgnoreList));
        private static readonly object _Sync = new object();

        /// <summary>
        /// Gets the file the list is kept in.
        /// </summary>
        public static string FilePathName => Path.Combine(FilePathUtility.UpdateServiceFullPath, "IgnoreList.xml");

        /// <summary>
        /// Gets the ISV-locked components.
        /// </summary>
        public static List<ISVComponent> IsvLocks
        {
            get
            {
                lock (_Sync)
                {
                    return Load().Root.Elements(ELM_ISV_LOCK)
                                 .Select(element => new ISVComponent((string)element.Attribute(ATTR_COMPONENT_ID), (string)element.Attribute(ATTR_NAME)))
                                 .ToList();
                }
            }
        }

        /// <summary>
        /// Locks a component (by device component ID) after an ISV update was installed for it.
        /// </summary>
        /// <param name="componentId">The device component ID.</param>
        /// <param name="name">The component name.</param>
        public static void AddIsvLock(string componentId, string name)
        {
            Change(root =>
            {
                root.Elements(ELM_ISV_LOCK).Where(element => IsComponent(element, componentId)).Remove();
                root.Add(new XElement(ELM_ISV_LOCK, new XAttribute(ATTR_COMPONENT_ID, componentId ?? string.Empty), new XAttribute(ATTR_NAME, name ?? string.Empty)));
                _Logger.Info($"ISV lock added for component [{componentId}] {name}");
            });
        }

        /// <summary>
        /// Removes the ISV lock of a component.
        /// </summary>
        /// <param name="componentId">The device component ID.</param>
        public static void RemoveIsvLock(string componentId)
        {
            Change(root =>
            {
                root.Elements(ELM_ISV_LOCK).Where(element => IsComponent(element, componentId)).Remove();
                _Logger.Info($"ISV lock removed for component [{componentId}]");
            });
        }

        /// <summary>
        /// Removes every ISV lock.
        /// </summary>
        public static void RemoveAllIsvLocks()
        {
            Change(root =>
            {
                root.Elements(ELM_ISV_LOCK).Remove();
                _Logger.Info("All ISV locks removed");
            });
        }

        /// <summary>
        /// Records the outcome of an install; a later record for the release replaces an earlier one.
        /// </summary>
        /// <param name="releaseId">The release ID.</param>
        /// <param name="succeeded">true if the install succeeded.</param>
        /// <param name="time">When it was installed.</param>
        /// <param name="details">What to note with it (e.g. the installer result); may be null.</param>
        public static void RememberInstalledUpdate(string releaseId, bool succeeded, DateTime time, string details = null)
        {
            if (string.IsNullOrWhiteSpace(releaseId))
            {
                return;
            }

            Change(root =>
            {
                root.Elements(ELM_UPDATE).Where(element => IsRelease(element, releaseId)).Remove();
                var element = new XElement(ELM_UPDATE,
                                           new XAttribute(ATTR_RELEASE_ID, releaseId),
                                           new XAttribute(ATTR_SUCCEEDED, succeeded),
                                           new XAttribute(ATTR_TIME, time.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)));
                if (details != null)
                {
                    element.Add(new XAttribute(ATTR_DETAILS, details));
                }

                root.Add(element);
                _Logger.Info($"Remembered the {(succeeded ? "successful" : "failed")} install of [{releaseId}]");
            });
        }

        /// <summary>
        /// Determines whether the release was installed successfully before.
        /// </summary>
        /// <param name="releaseId">The release ID.</param>
        /// <returns>true if its last install succeeded.</returns>
        public static bool CheckIfUpdatePreviouslySucceeded(string releaseId)
        {
            return GetOutcome(releaseId) == true;
        }

        /// <summary>
        /// Determines whether the last install of the release failed.
        /// </summary>
        /// <param name="releaseId">The release ID.</param>
        /// <returns>true if its last install failed.</returns>
        public static bool CheckIfUpdatePreviouslyFailed(string releaseId)
        {
            return GetOutcome(releaseId) == false;
        }

        private static bool? GetOutcome(string releaseId)
        {
            if (string.IsNullOrWhiteSpace(releaseId))
            {
                return null;
            }

            lock (_Sync)
            {
                var element = Load().Root.Elements(ELM_UPDATE).LastOrDefault(item => IsRelease(item, releaseId));
                return (bool?)element?.Attribute(ATTR_SUCCEEDED);
            }
        }

        private static bool IsRelease(XElement element, string releaseId)
        {
            return string.Equals((string)element.Attribute(ATTR_RELEASE_ID), releaseId, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsComponent(XElement element, string componentId)
        {
            return string.Equals((string)element.Attribute(ATTR_COMPONENT_ID), componentId, StringComparison.OrdinalIgnoreCase);
        }

        private static XDocument Load()
        {
            string path = FilePathName;
            if (File.Exists(path))
            {
                try
                {
                    var document = XDocument.Load(path);
                    if (document.Root?.Name == ELM_ROOT)
                    {
                        return document;
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error($"The ignore list [{path}] could not be read; starting a new one", ex);
                }
            }

            return new XDocument(new XElement(ELM_ROOT));
        }

        private static void Change(Action<XElement> change)
        {
            lock (_Sync)
            {
                var document = Load();
                change(document.Root);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePathName));
                document.Save(FilePathName);
            }
        }
    }
}
