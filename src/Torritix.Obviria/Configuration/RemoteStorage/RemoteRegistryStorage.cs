using System;
using Microsoft.Win32;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Logger;
using Registry = Torritix.Obviria.FrameworkCore.Storage.Registry;

namespace Torritix.Obviria.Configuration.RemoteStorage
{
    /// <summary>
    /// The registry storage of client applications: it writes the registry keys that the service reads
    /// (<see cref="RegistryStorage"/>) itself, and records in its log the identity that <see cref="InitSecurity"/>
    /// hands over.
    /// </summary>
    public sealed class RemoteRegistryStorage : RegistryStorageBase
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(RemoteRegistryStorage));

        /// <summary>
        /// These fields are static, so one InitSecurity call labels writes from every instance in
        /// the process. A later call replaces the name for all of them.
        /// </summary>
        private static string _ProcessName;
        private static bool _SecurityInitialized;

        /// <summary>
        /// Initializes a new instance of the RemoteRegistryStorage class.
        /// </summary>
        /// <param name="rootKey">Composite registry path (hive and key). Must not be null or empty.</param>
        public RemoteRegistryStorage(string rootKey)
            : base(rootKey)
        {
        }

        /// <summary>
        /// Hands over the identity of the client process and the security key that the service handed out to it.
        /// The key is not kept.
        /// </summary>
        /// <param name="processName">The main module name of the client process.</param>
        /// <param name="securityKey">The client's security key.</param>
        public static void InitSecurity(string processName, long securityKey)
        {
            // securityKey is only a parameter here; neither the key nor anything derived from it
            // is stored.
            _ProcessName = processName;
            _SecurityInitialized = true;
            _Logger.Debug("Remote registry storage initialized for " + processName);
        }

        #region Abstract Base Class Implmentation

        /// <inheritdoc />
        protected override object GetRegistryValue(string compositePath, object defaultValue)
        {
            return Registry.GetValue(compositePath, defaultValue);
        }

        /// <inheritdoc />
        protected override object[] GetMultipleRegistryValues(string[] compositePaths, object defaultValue)
        {
            var valueArray = new object[compositePaths.Length];
            for (var i = 0; i < compositePaths.Length; ++i)
            {
                valueArray[i] = Registry.GetValue(compositePaths[i], defaultValue);
            }
            return valueArray;
        }

        /// <inheritdoc />
        protected override void SetRegistryValue(string compositePath, object value, LocalRegistryValueKind valueType)
        {
            LogWrite(compositePath);
            // The value kind is converted by numeric value, so LocalRegistryValueKind members must
            // carry the same numbers as RegistryValueKind.
            Registry.SetValue(compositePath, value, (RegistryValueKind)valueType);
        }

        /// <inheritdoc />
        protected override void SetMultipleRegistryValues(SetValuesEncapsulation[] encapsulatedValues)
        {
            // Values are written one at a time, so each write is logged. A failure partway through
            // leaves the earlier values written.
            foreach (var encapsulatedValue in encapsulatedValues)
            {
                SetRegistryValue(encapsulatedValue.CompositePath, encapsulatedValue.Value, encapsulatedValue.ValueType);
            }
        }

        /// <inheritdoc />
        protected override void DeleteRegistryValue(string compositePath)
        {
            LogWrite(compositePath);
            Registry.DeleteValue(compositePath);
        }

        /// <inheritdoc />
        protected override void DeleteMultipleRegistryValues(string[] compositePaths)
        {
            // Deletes run one at a time as well, each logged, and stop at the first failure.
            foreach (var compositePath in compositePaths)
            {
                DeleteRegistryValue(compositePath);
            }
        }

        #endregion

        private static void LogWrite(string compositePath)
        {
            // Before InitSecurity is called, the log names an uninitialized client instead of a
            // process.
            _Logger.Debug((_SecurityInitialized ? _ProcessName : "An uninitialized client") + " changes " + compositePath);
        }
    }
}
