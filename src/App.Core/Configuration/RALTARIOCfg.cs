using Torritix.Obviria.Configuration;
using System;
using System.ComponentModel;
using System.Windows;


namespace Torritix.App.Core.Configuration
{
    /// <summary>
    /// Each property reads or writes one named key through the shared handler, passing the literal
    /// first argument of Get as that key's default.
    /// </summary>
    public static class RALTARIOCfg
    {
        /// <summary>
        /// Configuration handler 
        /// </summary>
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(RALTARIOCfg), null);

        /// <summary>
        /// Cache for LockSettings: null means storage has not been read yet. After the first read,
        /// the getter never reads storage again, so outside changes are not seen until the setter
        /// runs.
        /// </summary>
        private static bool? _LockSettings = null;

        //For the creation of ViewModel (which is Mock) within the Design Time constructor. This prevents automatic instatiating of ViewModel 
        //which is in conflict against actual ViewModel constructor as many of the control readings are uncessary.This flag will be true only
        //specifically during the creation of ViewModel (mock) within the DesignTime constructor.
        public static ConfigValue<bool> UseMockViewModel
        {
            get
            {
                // Getter only, so this class offers no way to store the flag.
                return _ConfigHandler.Get(false, "UseMockViewModel");
            }
        }

        /// <summary>
        /// The registry location of the configuration storage
        /// </summary>
        public const string REGISTRY_STORAGE_CFG_LOCATION = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Torritix\\UpdateService\\Clients\\CommandUpdate\\Preferences\\Cfg";

        //URL to Torritix command download
        public const string TorritixCommandURL = "https://updater.vendor.example/non_du/ClientService/commandupdate/installer.exe";

        public static ConfigValue<string> MyDocumentsPath
        {
            get
            {
                // Passes a factory rather than a value. Environment.SpecialFolder.Personal
                // resolves to the current user's Documents folder.
                return _ConfigHandler.Get<string>(() =>
               {
                   return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
               }, "MyDocumentsPath");
            }
        }

        /// <summary>
        /// The delay applied at startup
        /// </summary>
        public static ConfigValue<TimeSpan> StartupDelay
        {
            get
            {
                // Default of zero means startup proceeds with no delay.
                return _ConfigHandler.Get(TimeSpan.Zero, "StartupDelay");
            }
        }

        /// <summary>
        /// The wait time before an automatic system reboot
        /// </summary>
        public static ConfigValue<int> AutoRebootSystemWait
        {
            get
            {
                return _ConfigHandler.Get(15, "AutoRebootSystemWait");
            }
            set
            {
                _ConfigHandler.Set(value, false, "AutoRebootSystemWait");
            }
        }

        /// <summary>
        /// The automatic reboot flag
        /// </summary>
        public static ConfigValue<bool> AutoReboot
        {
            get
            {
                return _ConfigHandler.Get(false, "AutoReboot");
            }
            set
            {
                _ConfigHandler.Set(value, false, "AutoReboot");
            }
        }

        /// <summary>
        /// Report the wait time for scheduled reboot.
        /// </summary>
        public static ConfigValue<int> ScheduledRebootWait
        {
            get
            {
                return _ConfigHandler.Get<int>(0, "ScheduledRebootWait");
            }
            set
            {
                _ConfigHandler.Set(value, false, "ScheduledRebootWait");
            }
        }

        /// <summary>
        /// The log sorting parameter
        /// </summary>
        public static ConfigValue<string> ActivityLogSortColumn
        {
            get
            {
                // The stored string names the sort column, so a persisted value stays tied to that
                // name if the column is later renamed.
                return _ConfigHandler.Get("Entry.Timestamp", "ActivityLogSortColumn");
            }
            set
            {
                _ConfigHandler.Set(value, false, "ActivityLogSortColumn");
            }
        }

        /// <summary>
        /// The log sorting parameter
        /// </summary>
        public static ConfigValue<ListSortDirection> ActivityLogSortDirection
        {
            get
            {
                return _ConfigHandler.Get(ListSortDirection.Ascending, "ActivityLogSortDirection");
            }
            set
            {
                _ConfigHandler.Set(value, false, "ActivityLogSortDirection");
            }
        }

        /// <summary>
        /// The activity log date range
        /// </summary>
        public static ConfigValue<int> ActivityLogDateRangeValue
        {
            get
            {
                return _ConfigHandler.Get(30, "ActivityLogDateRangeValue");
            }
            set
            {
                _ConfigHandler.Set(value, false, "ActivityLogDateRangeValue");
            }
        }

        /// <summary>
        /// The current system details sorting parameter
        /// </summary>
        public static ConfigValue<string> SystemDetailsSortColumn
        {
            get
            {
                return _ConfigHandler.Get("ComponentType", "SystemDetailsSortColumn");
            }
            set
            {
                _ConfigHandler.Set(value, false, "SystemDetailsSortColumn");
            }
        }

        /// <summary>
        /// The current system details sorting parameter
        /// </summary>
        public static ConfigValue<ListSortDirection> SystemDetailsSortDirection
        {
            get
            {
                // Defaults to Descending, unlike the activity log and update history lists, which
                // default to Ascending.
                return _ConfigHandler.Get(ListSortDirection.Descending, "SystemDetailsSortDirection");
            }
            set
            {
                _ConfigHandler.Set(value, false, "SystemDetailsSortDirection");
            }
        }

        /// <summary>
        /// The update history sorting parameter
        /// </summary>
        public static ConfigValue<string> UpdateHistorySortColumn
        {
            get
            {
                return _ConfigHandler.Get("DateUpdated", "UpdateHistorySortColumn");
            }
            set
            {
                _ConfigHandler.Set(value, false, "UpdateHistorySortColumn");
            }
        }

        /// <summary>
        /// The update history sorting parameter
        /// </summary>
        public static ConfigValue<ListSortDirection> UpdateHistorySortDirection
        {
            get
            {
                return _ConfigHandler.Get(ListSortDirection.Ascending, "UpdateHistorySortDirection");
            }
            set
            {
                _ConfigHandler.Set(value, false, "UpdateHistorySortDirection");
            }
        }

        public static ConfigValue<WindowState> DefaultWindowState
        {
            get
            {
                return _ConfigHandler.Get(WindowState.Normal, "DefaultWindowState");
            }
            set
            {
                _ConfigHandler.Set(value, false, "DefaultWindowState");
            }
        }

        /// <summary>
        /// The expand update type parameter
        /// </summary>
        public static ConfigValue<bool> ExpandUpdateType
        {
            get
            {
                return _ConfigHandler.Get(false, "ExpandUpdateType");
            }
            set
            {
                _ConfigHandler.Set(value, false, "ExpandUpdateType");
            }
        }

        /// <summary>
        /// The URL for the feedback survey
        /// </summary>
        public static string FeedbackURL
        {
            get
            {
                // A plain string, not a ConfigValue, so the handler cannot override it. When
                // formatted, the placeholders map to lid, app version, system model, service tag,
                // BIOS revision, OS version and OS language, in order {0} to {6}.
                return "https://ips-invite.iperceptions.com/webValidator.aspx?sdfc=SURVEY_ID_PLACEHOLDER&source=SOURCE_ID_PLACEHOLDER&referrer=Application&appName=Torritix%20Command%20|%20Update&hv1=App_Name~Torritix%20Command%20|%20Update&lid={0}&hv2=App_Version~{1}&hv3=System_Model~{2}&hv4=Service_Tag~{3}&hv5=BIOS_Revision~{4}&hv6=OS_Version~{5}&hv7=OS_Language~{6}";
            }
        }

        /// <summary>
        /// The setup popup flag
        /// </summary>
        public static ConfigValue<bool> ShowSetupPopup
        {
            get
            {
                // Defaults to true, so the popup shows until something stores false.
                return _ConfigHandler.Get(true, "ShowSetupPopup");
            }
            set
            {
                _ConfigHandler.Set(value, false, "ShowSetupPopup");
            }
        }

        /// <summary>
        /// LastExportImport path settings for import/export operations
        /// </summary>
        public static ConfigValue<string> LastExportImportDirectory
        {
            get
            {
                // An empty default means no directory has been remembered yet.
                return _ConfigHandler.Get<string>(string.Empty, "LastExportImportDirectory");
            }
            set
            {
                _ConfigHandler.Set(value, false, "LastExportImportDirectory");
            }
        }

        /// <summary>
        /// Settings to block every setting related modification
        /// </summary>
        public static ConfigValue<bool> LockSettings
        {
            get
            {
                // Reads storage once and keeps the unwrapped bool in the cache.
                if (_LockSettings == null)
                {
                    _LockSettings = (bool)_ConfigHandler.Get(false, "LockSettings");
                }
                // Wraps the cached bool back into a ConfigValue, so callers never see the
                // handler's own instance.
                return (ConfigValue<bool>)_LockSettings.Value;
            }

            set
            {
                // Updates the cache before persisting, so the getter returns the new value even
                // though it no longer reads storage.
                _LockSettings = (bool)value;
                _ConfigHandler.Set(value, false, "LockSettings");
            }
        }
    }
}
