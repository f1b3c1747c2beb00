/*
 * Runs the /configure command, which does exactly one of import, export, lock or change settings
 * per run, checked in that order of precedence. For changes, defaults may be reset first, then a
 * writable view of Settings is created. The general, filter, proxy and schedule options are
 * written into that view, and the catalog and proxy checks run on the combined values before
 * anything is persisted. Validation failures throw InvalidArgumentsException, which Run rethrows;
 * any other exception sets the configure error return code. The writable view is deleted in the
 * finally block whatever the outcome.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using Torritix.App.Core.Configuration;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Transform;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.RALTARIO.CLI.Arguments;
using Torritix.RALTARIO.CLI.Log;
using O = Torritix.RALTARIO.CLI.Arguments.CommandLine.Options;

namespace Torritix.RALTARIO.CLI.Operations
{
    /// <summary>
    /// /configure: writes each option to the setting that the GUI's settings tabs write for the same thing
    /// (<see cref="Settings"/>, through the storage the service reads), imports or exports the settings, locks them
    /// (<see cref="RALTARIOCfg.LockSettings"/>) or restores their defaults. The changes are collected in a writable view
    /// and written together only when the custom proxy settings and the catalog locations they result in are valid.
    /// </summary>
    public class ConfigureConsole : IConsoleProcess
    {
        /// <summary>
        /// Every Apply method and both validation methods read their options from this command
        /// line.
        /// </summary>
        private readonly CommandLine _CommandLine;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigureConsole"/> class.
        /// </summary>
        /// <param name="commandLine">The validated command line.</param>
        public ConfigureConsole(CommandLine commandLine)
        {
            _CommandLine = commandLine;
        }

        /// <summary>
        /// Gets a value indicating whether the command is running.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Applies the options.
        /// </summary>
        public void Run()
        {
            IsRunning = true;
            try
            {
                // Runs before any branch so the static constructors of all Settings groups have
                // run by the time ResetAll is called in ChangeSettings.
                LoadSettingsGroups();
                // Import, export and lock exclude each other and the setting changes; once one of
                // them is found, any other options given with it are ignored because
                // ChangeSettings is never reached.
                if (_CommandLine.Has(O.ImportSettings))
                {
                    ImportSettings(ArgumentValidator.GetFullPath(_CommandLine, O.ImportSettings));
                }
                else if (_CommandLine.Has(O.ExportSettings))
                {
                    ExportSettings(ArgumentValidator.GetFullPath(_CommandLine, O.ExportSettings));
                }
                else if (_CommandLine.Has(O.LockSettings))
                {
                    // GetEnableDisable returns a nullable bool, and comparing it with true makes a
                    // null value unlock.
                    LockSettings(ArgumentValidator.GetEnableDisable(_CommandLine, O.LockSettings) == true);
                }
                else
                {
                    ChangeSettings();
                }
            }
            catch (InvalidArgumentsException)
            {
                // Argument errors, including those thrown by ValidateCatalogLocations and
                // ValidateProxy, go to the caller instead of being reported as a configure error.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure is logged with its details at debug level, shown with its
                // message, and turned into ConfigureSettingsError instead of propagating.
                CliLog.LogDebug("Unable to configure the settings.", e);
                CliLog.LogInfo("The settings could not be changed: " + e.Message, true, true);
                Program.ReturnCode = ReturnCodes.ConfigureSettingsError;
            }
            finally
            {
                // Deleted in finally so that a run that threw, including a failed validation,
                // leaves no writable view of Settings behind.
                ConfigManager.DeleteWritableView(typeof(Settings));
                IsRunning = false;
            }
        }

        /// <summary>
        /// Locks or unlocks the settings in the GUI. Kept in its own method: the client preferences
        /// (<see cref="RALTARIOCfg"/>) are loaded only when this option is given.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LockSettings(bool locked)
        {
            RALTARIOCfg.LockSettings = locked;
            CliLog.LogInfo(locked ? "The settings are locked." : "The settings are unlocked.", false, true);
            Program.ReturnCode = ReturnCodes.Normal;
        }

        /// <summary>
        /// Imports the settings file that /configure -exportSettings (or the GUI) wrote.
        /// </summary>
        private static void ImportSettings(string file)
        {
            // Stays false when the file cannot be opened or Import throws, so those cases and a
            // false return from Import all report ImportSettingsError.
            bool imported = false;
            try
            {
                // FileShare.ReadWrite lets the file be read even while another process has it open
                // for writing.
                using (Stream stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    imported = Settings.Import(new XmlImporter(stream));
                }
            }
            catch (Exception e)
            {
                CliLog.LogDebug("Unable to import the settings from " + file, e);
            }

            if (imported)
            {
                CliLog.LogInfo("The settings were imported from " + file, false, true);
                Program.ReturnCode = ReturnCodes.Normal;
            }
            else
            {
                CliLog.LogInfo("The settings could not be imported from " + file, false, true);
                Program.ReturnCode = ReturnCodes.ImportSettingsError;
            }
        }

        /// <summary>
        /// Exports the settings to <see cref="Constants.SETTINGS_FILE_NAME"/> in a folder.
        /// </summary>
        private static void ExportSettings(string folder)
        {
            // The option gives only the folder; the file name is fixed, and the folder is created
            // when missing.
            string file = Path.Combine(folder, Constants.SETTINGS_FILE_NAME);
            bool exported = false;
            try
            {
                Directory.CreateDirectory(folder);
                // The CLI assembly's version is passed to Export along with the target file.
                exported = Settings.Export(file, typeof(Program).Assembly.GetName().Version);
            }
            catch (Exception e)
            {
                CliLog.LogDebug("Unable to export the settings to " + file, e);
            }

            if (exported)
            {
                CliLog.LogInfo("The settings were exported to " + file, false, true);
                Program.ReturnCode = ReturnCodes.Normal;
            }
            else
            {
                CliLog.LogInfo("The settings could not be exported to " + file, false, true);
                Program.ReturnCode = ReturnCodes.ExportSettingsError;
            }
        }

        /// <summary>
        /// Writes the setting options.
        /// </summary>
        private void ChangeSettings()
        {
            // Resetting happens before the writable view is created, so the other options given
            // with it are applied on top of the defaults.
            if (_CommandLine.Has(O.RestoreDefaults))
            {
                ConfigManager.ResetAll(typeof(Settings));
                CliLog.LogInfo("The default settings were restored.", false, true);
            }

            // All Apply methods write into this view, and nothing is stored until
            // PersistDirtyViewItems.
            Settings.CreateWritableView();
            ApplyGeneral();
            ApplyFilters();
            ApplyProxy();
            ApplySchedule();

            // The checks run after every option is applied, so they see the combined result; for
            // example, disabling the default catalog together with a new -catalogLocation passes.
            ValidateCatalogLocations();
            // Proxy settings are checked only when a proxy option was given, so stored proxy
            // values do not block unrelated changes.
            if (IsProxyChanged())
            {
                ValidateProxy();
            }

            // When the options changed no value, nothing is written and the modified time is left
            // as it was.
            if (Settings.HasUnsavedChanges())
            {
                Settings.General.SettingsModifiedTime = DateTime.Now.ToString();
                Settings.PersistDirtyViewItems();
                CliLog.LogInfo("The settings were updated.", false, true);
            }

            // Normal is also returned when there was nothing to save.
            Program.ReturnCode = ReturnCodes.Normal;
        }

        #region Options

        private void ApplyGeneral()
        {
            // A null list keeps the stored catalog paths; any other list replaces them as a whole
            // instead of adding to them.
            var catalogs = ArgumentValidator.GetCatalogLocations(_CommandLine);
            if (catalogs != null)
            {
                Settings.General.CustomCatalogPaths = catalogs.ToArray();
            }

            // Each of these is written only when its option carries an enable or disable value.
            SetIfGiven(O.DefaultSourceLocation, value => Settings.General.EnableDefaultTorritixCatalog = value);
            SetIfGiven(O.UserConsent, value => Settings.General.UserConsent = value);
            SetIfGiven(O.AutoSuspendBitLocker, value => Settings.General.SuspendBitLocker = value);
            SetIfGiven(O.AdvancedDriverRestore, value => Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled = value);
            if (_CommandLine.Has(O.BiosPassword))
            {
                // Stored encrypted through Protect, the same way as the proxy password.
                Settings.General.BiosPassword = Protect(_CommandLine[O.BiosPassword]);
            }

            string downloadLocation = ArgumentValidator.GetFullPath(_CommandLine, O.DownloadLocation);
            if (downloadLocation != null)
            {
                Settings.General.DownloadPath = downloadLocation;
            }

            string driverLibrary = ArgumentValidator.GetFileLocation(_CommandLine, O.DriverLibraryLocation);
            if (driverLibrary != null)
            {
                // Setting a driver library location also turns IsCabSourceTorritix off, so that
                // CabPath is used.
                Settings.AdvancedDriverRestore.IsCabSourceTorritix = false;
                Settings.AdvancedDriverRestore.CabPath = driverLibrary;
            }
        }

        private void ApplyFilters()
        {
            // Each given list sets every flag of its group, so values left out are turned off, not
            // kept. For example, security and critical enable those two and disable recommended
            // and optional.
            var severities = ArgumentValidator.GetList(_CommandLine, O.UpdateSeverity, ArgumentValidator.Severities);
            if (severities != null)
            {
                Settings.UpdateFilter.RecommendedLevel.IsSecurityUpdatesSelected = severities.Contains("security");
                Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected = severities.Contains("critical");
                Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected = severities.Contains("recommended");
                Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected = severities.Contains("optional");
            }

            var types = ArgumentValidator.GetList(_CommandLine, O.UpdateType, ArgumentValidator.UpdateTypes);
            if (types != null)
            {
                Settings.UpdateFilter.UpdateType.IsBiosSelected = types.Contains("bios");
                Settings.UpdateFilter.UpdateType.IsFirmwareSelected = types.Contains("firmware");
                Settings.UpdateFilter.UpdateType.IsDriverSelected = types.Contains("driver");
                Settings.UpdateFilter.UpdateType.IsApplicationSelected = types.Contains("application");
                Settings.UpdateFilter.UpdateType.IsUtilitySelected = types.Contains("utility");
                Settings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected = types.Contains("others");
            }

            // These are the same lists that CommandLineFilter turns into a filter for a single
            // run; here they are stored as the settings filter.
            var categories = ArgumentValidator.GetList(_CommandLine, O.UpdateDeviceCategory, ArgumentValidator.DeviceCategories);
            if (categories != null)
            {
                Settings.UpdateFilter.DeviceCategory.IsAudioSelected = categories.Contains("audio");
                Settings.UpdateFilter.DeviceCategory.IsVideoSelected = categories.Contains("video");
                Settings.UpdateFilter.DeviceCategory.IsNetworkSelected = categories.Contains("network");
                Settings.UpdateFilter.DeviceCategory.IsStorageSelected = categories.Contains("storage");
                Settings.UpdateFilter.DeviceCategory.IsInputSelected = categories.Contains("input");
                Settings.UpdateFilter.DeviceCategory.IsChipsetSelected = categories.Contains("chipset");
                Settings.UpdateFilter.DeviceCategory.IsDeviceCategoryOtherSelected = categories.Contains("others");
            }
        }

        private void ApplyProxy()
        {
            // The option enables the custom proxy, so the stored flag is its inverse: enable
            // stores UseDefaultProxy false.
            SetIfGiven(O.CustomProxy, value => Settings.General.CustomProxySettings.UseDefaultProxy = !value);
            SetIfGiven(O.ProxyAuthentication, value => Settings.General.CustomProxySettings.UseAuthentication = value);

            if (_CommandLine.Has(O.ProxyHost))
            {
                // Trimmed so that surrounding spaces do not reach the proxy URI check in
                // ValidateProxy.
                Settings.General.CustomProxySettings.Server = _CommandLine[O.ProxyHost].Trim();
            }

            // When GetProxyPort returns true, the nullable port is stored exactly as it was
            // returned.
            if (ArgumentValidator.GetProxyPort(_CommandLine, out int? port))
            {
                Settings.General.CustomProxySettings.Port = port;
            }

            if (_CommandLine.Has(O.ProxyUsername))
            {
                Settings.General.CustomProxySettings.ProxyAuthentication.UserName = _CommandLine[O.ProxyUsername];
            }

            if (_CommandLine.Has(O.ProxyPassword))
            {
                Settings.General.CustomProxySettings.ProxyAuthentication.Credential = Protect(_CommandLine[O.ProxyPassword]);
            }
        }

        /// <summary>
        /// Encrypts a password as the settings store it; an empty or missing password gives an empty value.
        /// </summary>
        private static string Protect(string text)
        {
            // The characters are copied into a SecureString because Settings.EncyptSecureString
            // takes that type, and the using block disposes it after encryption.
            using (var password = new SecureString())
            {
                // A null text is encrypted as an empty string instead of throwing.
                foreach (char c in text ?? string.Empty)
                {
                    password.AppendChar(c);
                }

                return Settings.EncyptSecureString(password);
            }
        }

        private void ApplySchedule()
        {
            // The automation mode is set independently of the schedule mode below.
            var action = ArgumentValidator.GetScheduleAction(_CommandLine);
            if (action != null)
            {
                Settings.Schedule.AutomationMode = action.Value;
            }

            // Schedule modes are applied in a fixed order, so when several are given the last one
            // wins: weekly, then monthly, then manual, then auto. The time is stored as today's
            // date plus the given time of day, so 02:30 becomes today at 02:30.
            if (ArgumentValidator.GetWeeklySchedule(_CommandLine, out DayOfWeek day, out TimeSpan weeklyTime))
            {
                Settings.Schedule.ScheduleMode = ScheduleModeOption.Weekly;
                Settings.Schedule.DayOfWeek = day;
                Settings.Schedule.Time = DateTime.Today + weeklyTime;
            }

            if (ArgumentValidator.GetMonthlySchedule(_CommandLine, out int dayOfMonth, out TimeSpan monthlyTime))
            {
                Settings.Schedule.ScheduleMode = ScheduleModeOption.Monthly;
                // The day is stored as text, so 15 becomes "15".
                Settings.Schedule.DayOfMonth = dayOfMonth.ToString();
                Settings.Schedule.Time = DateTime.Today + monthlyTime;
            }

            // Manual and auto replace only the mode; any day or time set above remains in the
            // settings.
            if (_CommandLine.Has(O.ScheduleManual))
            {
                Settings.Schedule.ScheduleMode = ScheduleModeOption.ManualUpdates;
            }

            if (_CommandLine.Has(O.ScheduleAuto))
            {
                Settings.Schedule.ScheduleMode = ScheduleModeOption.Auto;
            }

            var rebootWait = ArgumentValidator.GetScheduledReboot(_CommandLine);
            if (rebootWait != null)
            {
                Settings.Schedule.RebootWait = rebootWait.Value;
            }
        }

        /// <summary>
        /// The setter is called only for a non-null value, so an option without an enable or
        /// disable value leaves the stored value unchanged.
        /// </summary>
        private void SetIfGiven(string option, Action<bool> set)
        {
            bool? value = ArgumentValidator.GetEnableDisable(_CommandLine, option);
            if (value != null)
            {
                set(value.Value);
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// The default catalog may be disabled only when a custom catalog is set (as the GUI's settings tab checks).
        /// </summary>
        private void ValidateCatalogLocations()
        {
            // The check runs only when a catalog option was given, so stored values are not
            // checked again on other changes.
            if (!_CommandLine.Has(O.DefaultSourceLocation) && !_CommandLine.Has(O.CatalogLocation))
            {
                return;
            }

            // Blank entries and the Torritix catalog path itself do not count as custom catalogs,
            // and a null stored array counts as empty.
            var customCatalogs = ((string[])Settings.General.CustomCatalogPaths ?? new string[0])
                .Where(path => !string.IsNullOrWhiteSpace(path) && path != Settings.TORRITIX_CATALOG);
            // For example, disabling the default catalog while the custom paths hold only the
            // Torritix catalog path still throws.
            if (!(bool)Settings.General.EnableDefaultTorritixCatalog && !customCatalogs.Any())
            {
                throw new InvalidArgumentsException("The default source location cannot be disabled when no custom catalog location is set; use -catalogLocation.");
            }
        }

        private bool IsProxyChanged()
        {
            // Any one of the six proxy options triggers the check of all proxy settings, including
            // the stored ones that were not given.
            return new[] { O.CustomProxy, O.ProxyAuthentication, O.ProxyHost, O.ProxyPort, O.ProxyUsername, O.ProxyPassword }.Any(_CommandLine.Has);
        }

        /// <summary>
        /// Validates all custom proxy settings as the GUI's proxy settings do: with a custom proxy the host is required
        /// and must make a proxy URI with the port, and with authentication the user name is required.
        /// </summary>
        private static void ValidateProxy()
        {
            // With the default proxy, the host, port and user name are not checked at all.
            if ((bool)Settings.General.CustomProxySettings.UseDefaultProxy)
            {
                return;
            }

            string server = Settings.General.CustomProxySettings.Server;
            int? port = Settings.General.CustomProxySettings.Port;
            if (string.IsNullOrWhiteSpace(server))
            {
                throw new InvalidArgumentsException("The custom proxy settings are not valid: the proxy host is required (-proxyHost).");
            }

            // The built URI is discarded, so only the result code matters; the callback logs error
            // details at debug level.
            var result = ProxyUriUtility.MakeProxyUri(server, port, e => CliLog.LogDebug(e.Message, e), out Uri _);
            switch (result)
            {
                case ProxyUriUtility.ReturnCodes.Success:
                    break;
                case ProxyUriUtility.ReturnCodes.InvalidMakeUriRequestPortConflict:
                    throw new InvalidArgumentsException("The custom proxy settings are not valid: the proxy port conflicts with the port of the proxy host.");
                case ProxyUriUtility.ReturnCodes.InvalidMakeUriRequestInvalidPort:
                    throw new InvalidArgumentsException("The custom proxy settings are not valid: the proxy port is out of range.");
                // Every result code not handled above is reported as an invalid host.
                default:
                    throw new InvalidArgumentsException($"The custom proxy settings are not valid: the proxy host '{server}' is not a valid FQDN or IP address.");
            }

            // This is checked only after the host passes, so a missing host is reported first.
            if ((bool)Settings.General.CustomProxySettings.UseAuthentication
                && string.IsNullOrWhiteSpace(Settings.General.CustomProxySettings.ProxyAuthentication.UserName))
            {
                throw new InvalidArgumentsException("The custom proxy settings are not valid: the proxy username is required with proxy authentication (-proxyUsername).");
            }
        }

        #endregion

        /// <summary>
        /// Creates the handlers of every settings group, so that restoring the defaults resets them all.
        /// </summary>
        private static void LoadSettingsGroups()
        {
            // Recurses through the nested types so the static constructor of every settings group
            // has run; RunClassConstructor does not run a constructor that has already run.
            void Load(Type type)
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (Type nested in type.GetNestedTypes())
                {
                    Load(nested);
                }
            }

            Load(typeof(Settings));
        }
    }
}
