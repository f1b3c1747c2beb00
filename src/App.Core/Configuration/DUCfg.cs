using Torritix.Obviria.Configuration;
using Torritix.Obviria.Update;
using System.ComponentModel;
using System.Windows;

namespace Torritix.App.Core.Configuration
{
    /// <summary>
    /// Configuration class for Torritix Update
    /// </summary>
    public static class DUCfg
    {
        /// <summary>
        /// Absolute path in the local machine hive, so any value stored here applies to every user
        /// on the machine.
        /// </summary>
        public const string REGISTRY_STORAGE_CFG_LOCATION = @"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\UpdateService\Clients\Update\Preferences\Cfg";
        public const string TorritixCommandURL = @"https://updates.example/non_du/ClientService/update/installer.exe";
        /// <summary>
        /// Composite format string with seven placeholders in order: lid, app version, system
        /// model, service tag, BIOS revision, OS version, OS language. Arguments are inserted
        /// unescaped, so they must already be URL-encoded.
        /// </summary>
        public const string FeedbackURLCyberel =
            "https://ips-invite.iperceptions.com/webValidator.aspx?" +
            "sdfc=SURVEY_ID_PLACEHOLDER&" +
            "source=102226&referrer=Application&" +
            "appName=Cyberel%20Update&" +
            "hv1=App_Name~Cyberel%20Update&" +
            "lid={0}&" +
            "hv2=App_Version~{1}&" +
            "hv3=System_Model~{2}&" +
            "hv4=Service_Tag~{3}&" +
            "hv5=BIOS_Revision~{4}&" +
            "hv6=OS_Version~{5}&" +
            "hv7=OS_Language~{6}";


        /// <summary>
        /// Same seven placeholders and order as FeedbackURLCyberel; only the application name
        /// differs.
        /// </summary>
        public const string FeedbackURL =
           "https://ips-invite.iperceptions.com/webValidator.aspx?" +
           "sdfc=SURVEY_ID_PLACEHOLDER&" +
           "source=102226&referrer=Application&" +
           "appName=Torritix%20Update&" +
           "hv1=App_Name~Torritix%20Update&" +
           "lid={0}&" +
           "hv2=App_Version~{1}&" +
           "hv3=System_Model~{2}&" +
           "hv4=Service_Tag~{3}&" +
           "hv5=BIOS_Revision~{4}&" +
           "hv6=OS_Version~{5}&" +
           "hv7=OS_Language~{6}";

        #region "Private member variables"
        /// <summary>
        /// A static object for the config handler instance.
        /// </summary>
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(DUCfg));
        #endregion


        /// <summary>
        /// Gets or sets the default window state when user open the application.
        /// Options are normal and mazimized
        /// </summary>
        /// <value>The default window state.</value>
        public static ConfigValue<WindowState> DefaultWindowState
        {
            // Falls back to Normal when no window state has been stored.
            get { return _ConfigHandler.Get<WindowState>(WindowState.Normal); }
            set { _ConfigHandler.Set(value); }
        }

        /// <summary>
        /// Gets or sets the Auto Reboot option.
        /// </summary>
        /// <value>
        /// True if Auto Reboot is enabled, False if not.
        /// </value>
        public static ConfigValue<bool> AutoReboot
        {
            // Falls back to false, so auto reboot stays off until it is explicitly set.
            get { return _ConfigHandler.Get(false); }
            set { _ConfigHandler.Set(value); }
        }

        /// <summary>
        /// Gets or sets the Auto Reboot of system wait time.
        /// </summary>
        /// <value>
        /// Time in integer to wait befor count down.
        /// </value>
        public static ConfigValue<int> AutoRebootSystemWait
        {
            // Falls back to 15 when no wait time has been stored.
            get { return _ConfigHandler.Get<int>(15); }
            set { _ConfigHandler.Set(value); }
        }

        /// <summary>
        /// Gets or sets the name of the selected column in the system detail grid.
        /// </summary>
        /// <value>The name of the selected column in the system detail grid.</value>
        public static ConfigValue<string> SystemDetailsSortColumn
        {
            // Falls back to sorting by "ComponentType" when no column has been saved.
            get { return _ConfigHandler.Get("ComponentType"); }
            set { _ConfigHandler.Set(value); }
        }

        /// <summary>
        /// Gets or sets the column sort direction in the system detail grid.
        /// </summary>
        /// <value>The column sort direction in the system detail grid.</value>
        public static ConfigValue<ListSortDirection> SystemDetailsSortDirection
        {
            // Falls back to descending order when no direction has been saved.
            get { return _ConfigHandler.Get(ListSortDirection.Descending); }
            set { _ConfigHandler.Set(value); }
        }
    }
}
