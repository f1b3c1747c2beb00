// Stand-in for WinRT Windows.Storage.ApplicationData (Windows.winmd): the packaged (Desktop Bridge) application's
// data stores. Only the members the GUI names: ApplicationData.Current.LocalFolder.Path.
using System;
using System.IO;

namespace Windows.Storage
{
    /// <summary>
    /// Provides access to the application data store of the packaged application.
    /// </summary>
    public sealed class ApplicationData
    {
        private static readonly ApplicationData _Current = new ApplicationData();

        private ApplicationData()
        {
            string local = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages",
                AppDomain.CurrentDomain.FriendlyName, "LocalState");
            LocalFolder = new StorageFolder(local);
        }

        /// <summary>
        /// The application data store of the current application.
        /// </summary>
        public static ApplicationData Current => _Current;

        /// <summary>
        /// The folder in the local application data store (LocalState).
        /// </summary>
        public StorageFolder LocalFolder { get; }
    }
}
