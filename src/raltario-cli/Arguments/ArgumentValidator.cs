/*
 * Decides whether a parsed command line may run and turns its option values into typed values for
 * the commands. Validate first looks up the options the command accepts and refuses any other
 * option. It then runs that command's checks, which reject bad combinations and call the public
 * readers only for the exceptions they throw, discarding what they return. The commands later call
 * the same readers to get the values, so a reader's rules are the same at check time and at use
 * time. Paths are also tested against the reserved-folder rules, which compare lower-cased paths
 * with backslashes and no trailing separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using O = Torritix.RALTARIO.CLI.Arguments.CommandLine.Options;

namespace Torritix.RALTARIO.CLI.Arguments
{
    /// <summary>
    /// The rules of the usage text (<see cref="UsageInformation.Usage"/>): which options each command takes, which
    /// options cannot be combined, and the values each option accepts. Every rule is checked before a command runs,
    /// so that a refused command line changes nothing. The value readers give the checked values to the commands.
    /// </summary>
    public static class ArgumentValidator
    {
        #region Option sets

        /// <summary>
        /// Validate tests option names against these arrays with plain string equality, so a name
        /// must match the casing of the constants in Options exactly.
        /// </summary>
        private static readonly string[] _ScanOptions =
            { O.CatalogLocation, O.DefaultSourceLocation, O.UpdateSeverity, O.UpdateType, O.UpdateDeviceCategory, O.Report, O.Silent, O.OutputLog };

        /// <summary>
        /// Which of the three password options may be given together is not settled by this list;
        /// ValidateEncryptedPassword decides that later.
        /// </summary>
        private static readonly string[] _ApplyUpdatesOptions =
        {
            O.CatalogLocation, O.DefaultSourceLocation, O.UpdateSeverity, O.UpdateType, O.UpdateDeviceCategory, O.Reboot, O.Silent,
            O.OutputLog, O.AutoSuspendBitLocker, O.EncryptionKey, O.EncryptedPassword, O.EncryptedPasswordFile,
        };

        /// <summary>
        /// The driver install takes no catalog or filter options, so any of them given with
        /// /driverInstall fails the allowed-option test.
        /// </summary>
        private static readonly string[] _DriverInstallOptions = { O.DriverLibraryLocation, O.Reboot, O.Silent, O.OutputLog };

        /// <summary>
        /// The rules on combining these options (the sole options, and at most one schedule) are
        /// enforced in the configure branch of Validate, not by this list.
        /// </summary>
        private static readonly string[] _ConfigureOptions =
        {
            O.ImportSettings, O.ExportSettings, O.LockSettings, O.BiosPassword, O.AdvancedDriverRestore, O.DriverLibraryLocation,
            O.CatalogLocation, O.DefaultSourceLocation, O.DownloadLocation, O.UpdateSeverity, O.UpdateType, O.UpdateDeviceCategory,
            O.UserConsent, O.CustomProxy, O.ProxyAuthentication, O.ProxyHost, O.ProxyPort, O.ProxyUsername, O.ProxyPassword, O.Silent,
            O.OutputLog, O.ScheduleAction, O.ScheduleWeekly, O.ScheduleMonthly, O.ScheduleManual, O.ScheduleAuto, O.ScheduledReboot,
            O.RestoreDefaults, O.AutoSuspendBitLocker,
        };

        /// <summary>
        /// EncryptionKey and Password are not only allowed here but also required, through
        /// RequireOption in Validate.
        /// </summary>
        private static readonly string[] _GenerateEncryptedPasswordOptions = { O.EncryptionKey, O.Password, O.OutputPath, O.Silent, O.OutputLog };

        /// <summary>
        /// Validate reads this dictionary with its indexer, so the command must be one of these
        /// keys exactly as written. An empty array means any option given with that command is
        /// refused, unless IsHelpRequested ended Validate earlier.
        /// </summary>
        private static readonly Dictionary<string, string[]> _CommandOptions = new Dictionary<string, string[]>
        {
            { CommandLine.Commands.Help, new string[0] },
            { CommandLine.Commands.QuestionMark, new string[0] },
            { CommandLine.Commands.Version, new string[0] },
            { CommandLine.Commands.Scan, _ScanOptions },
            { CommandLine.Commands.ApplyUpdates, _ApplyUpdatesOptions },
            { CommandLine.Commands.DriverInstall, _DriverInstallOptions },
            { CommandLine.Commands.Configure, _ConfigureOptions },
            { CommandLine.Commands.GenerateEncryptedPassword, _GenerateEncryptedPasswordOptions },
        };

        /// <summary>The options that go with every command that takes options.</summary>
        private static readonly string[] _OutputOptions = { O.Silent, O.OutputLog };

        /// <summary>The /configure options that cannot be used with other options except -outputLog and -silent.</summary>
        private static readonly string[] _SoleOptions = { O.ImportSettings, O.ExportSettings, O.LockSettings };

        /// <summary>The schedule options that exclude each other.</summary>
        private static readonly string[] _ScheduleOptions = { O.ScheduleWeekly, O.ScheduleMonthly, O.ScheduleManual, O.ScheduleAuto };

        #endregion

        #region Value lists

        /// <summary>The values of -updateSeverity.</summary>
        public static readonly string[] Severities = { "security", "critical", "recommended", "optional" };

        /// <summary>The values of -updateType.</summary>
        public static readonly string[] UpdateTypes = { "bios", "firmware", "driver", "application", "utility", "others" };

        /// <summary>The values of -updateDeviceCategory.</summary>
        public static readonly string[] DeviceCategories = { "audio", "video", "network", "storage", "input", "chipset", "others" };

        /// <summary>
        /// The keys are compared without regard to case, so "downloadandnotify" also gives
        /// AutomationModes.DownloadAndNotify; GetScheduleAction trims the value before the lookup.
        /// </summary>
        private static readonly Dictionary<string, AutomationModes> _ScheduleActions = new Dictionary<string, AutomationModes>(StringComparer.OrdinalIgnoreCase)
        {
            { "NotifyAvailableUpdates", AutomationModes.ScanAndNotify },
            { "DownloadAndNotify", AutomationModes.DownloadAndNotify },
            { "DownloadInstallAndNotify", AutomationModes.DownloadInstallAndNotify },
        };

        /// <summary>
        /// The order must stay Sunday first, because GetWeeklySchedule casts the found index
        /// straight to DayOfWeek (Sunday is 0): "wed" is found at index 3, which is
        /// DayOfWeek.Wednesday.
        /// </summary>
        private static readonly string[] _Days = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

        /// <summary>
        /// GetScheduledReboot casts the accepted number itself to RebootWaitOption, so each entry
        /// here is used as that enum's value: 30 becomes (RebootWaitOption)30.
        /// </summary>
        private static readonly int[] _RebootWaits = { 5, 15, 30, 60 };

        /// <summary>
        /// Each ';'-separated catalog path must carry one of these extensions; GetCatalogLocations
        /// passes this array to ValidateFilePath.
        /// </summary>
        private static readonly string[] _CatalogExtensions = { ".xml", ".cab" };

        #endregion

        /// <summary>
        /// Checks the command line against every rule of its command.
        /// </summary>
        /// <param name="commandLine">The parsed command line.</param>
        /// <exception cref="InvalidArgumentsException">A rule is broken; the message says which.</exception>
        public static void Validate(CommandLine commandLine)
        {
            // A help request skips every rule, the allowed-option test included, so options given
            // alongside it are not refused here.
            if (commandLine.IsHelpRequested)
            {
                return;
            }

            string command = commandLine.Command;
            string[] allowed = _CommandOptions[command];
            // The first option not in the command's list throws; for example -report with
            // /driverInstall names -report in the message.
            foreach (string option in commandLine.OptionNames)
            {
                if (!allowed.Contains(option))
                {
                    throw new InvalidArgumentsException($"The option -{option} is not supported by the /{command} command.");
                }
            }

            // Options other than -silent and -outputLog; only the configure branch uses this list,
            // to count and classify the options that actually change something.
            var actionOptions = commandLine.OptionNames.Where(option => !_OutputOptions.Contains(option)).ToList();

            // This runs for every command before the switch; a command that does not accept
            // -outputLog has already been refused by the test above.
            ValidateOutputLog(commandLine);

            // Help, ? and version have no case here: once their (empty) option lists have been
            // checked, nothing more is needed.
            switch (command)
            {
                case CommandLine.Commands.Scan:
                    // ValidateFilterOptions reads the three filter lists and discards them; only a
                    // throw from GetList matters here.
                    ValidateFilterOptions(commandLine);
                    // /scan and /applyUpdates take one catalog, while /configure may store several
                    // joined by ';'.
                    ValidateCatalogLocation(commandLine, singlePath: true);
                    ValidateEnableDisable(commandLine, O.DefaultSourceLocation);
                    // The report goes to a folder, so a path naming an existing file is refused by
                    // ValidateFolder.
                    ValidateFolder(commandLine, O.Report);
                    break;

                case CommandLine.Commands.ApplyUpdates:
                    ValidateFilterOptions(commandLine);
                    ValidateCatalogLocation(commandLine, singlePath: true);
                    // Each listed option is read in turn, and the first value that is neither
                    // enable nor disable throws.
                    ValidateEnableDisable(commandLine, O.DefaultSourceLocation, O.Reboot, O.AutoSuspendBitLocker);
                    ValidateEncryptedPassword(commandLine);
                    break;

                case CommandLine.Commands.DriverInstall:
                    ValidateEnableDisable(commandLine, O.Reboot);
                    // The driver library must be a .cab file; a local one is also checked against
                    // the reserved folders, a remote one is not.
                    ValidateFile(commandLine, O.DriverLibraryLocation, new[] { ".cab" });
                    break;

                case CommandLine.Commands.Configure:
                    // For example "/configure -silent" leaves actionOptions empty and is refused.
                    if (actionOptions.Count == 0)
                    {
                        throw new InvalidArgumentsException("The /configure command requires at least one option other than -silent and -outputLog.");
                    }

                    // With "-importSettings" plus "-silent", actionOptions has one entry and
                    // passes; adding "-updateType" makes two entries and throws, naming the first
                    // sole option in option order.
                    string sole = actionOptions.FirstOrDefault(option => _SoleOptions.Contains(option));
                    if (sole != null && actionOptions.Count > 1)
                    {
                        throw new InvalidArgumentsException($"The option -{sole} cannot be used with any other options except -outputLog and -silent.");
                    }

                    var schedules = actionOptions.Where(option => _ScheduleOptions.Contains(option)).ToList();
                    // The message names the first two schedule options in the order they were
                    // given, for example -scheduleWeekly and -scheduleAuto.
                    if (schedules.Count > 1)
                    {
                        throw new InvalidArgumentsException($"The options -{schedules[0]} and -{schedules[1]} cannot be used together.");
                    }

                    ValidateFilterOptions(commandLine);
                    // singlePath false lets /configure take several catalogs, each still checked
                    // for extension and reserved folders.
                    ValidateCatalogLocation(commandLine, singlePath: false);
                    // LockSettings is one of the sole options but still needs an enable or disable
                    // value, which is checked here.
                    ValidateEnableDisable(commandLine, O.LockSettings, O.AdvancedDriverRestore, O.DefaultSourceLocation, O.UserConsent,
                        O.CustomProxy, O.ProxyAuthentication, O.AutoSuspendBitLocker);
                    ValidateFile(commandLine, O.ImportSettings, new[] { ".xml" });
                    // ExportSettings and DownloadLocation are folders; each is refused when it
                    // names an existing file or lies in a reserved folder.
                    ValidateFolder(commandLine, O.ExportSettings);
                    ValidateFolder(commandLine, O.DownloadLocation);
                    ValidateFile(commandLine, O.DriverLibraryLocation, new[] { ".cab" });
                    ValidateProxyPort(commandLine);
                    ValidateProxyHost(commandLine);
                    // These readers are called only so that a bad schedule or reboot value throws
                    // now; the values and out parameters are discarded and read again by the
                    // command.
                    GetScheduleAction(commandLine);
                    GetWeeklySchedule(commandLine, out _, out _);
                    GetMonthlySchedule(commandLine, out _, out _);
                    GetScheduledReboot(commandLine);
                    break;

                case CommandLine.Commands.GenerateEncryptedPassword:
                    // Both options are required before their values are read, so the indexer is
                    // not relied on for a missing key or password.
                    RequireOption(commandLine, O.EncryptionKey, CommandLine.Commands.GenerateEncryptedPassword);
                    RequireOption(commandLine, O.Password, CommandLine.Commands.GenerateEncryptedPassword);
                    ValidateEncryptionKey(commandLine[O.EncryptionKey]);
                    // Only a null or empty password is refused here; a value of spaces passes this
                    // check.
                    if (string.IsNullOrEmpty(commandLine[O.Password]))
                    {
                        throw new InvalidArgumentsException("The option -password requires a password.");
                    }

                    ValidateFolder(commandLine, O.OutputPath);
                    break;
            }
        }

        #region Value readers

        /// <summary>
        /// Reads an enable|disable option.
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <param name="option">The option.</param>
        /// <returns>True for enable, false for disable, null when the option was not given.</returns>
        public static bool? GetEnableDisable(CommandLine commandLine, string option)
        {
            // A null value means the option was not given, and the caller keeps its current
            // setting.
            string value = commandLine[option];
            if (value == null)
            {
                return null;
            }

            // Compared without regard to case: "Enable" and "ENABLE" both give true; any other
            // text, such as "on", throws.
            if (string.Equals(value, "enable", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (string.Equals(value, "disable", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            throw new InvalidArgumentsException($"The value '{value}' of -{option} is not valid. Expected value(s): <enable|disable>");
        }

        /// <summary>
        /// Reads a comma separated list option (-updateSeverity, -updateType, -updateDeviceCategory).
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <param name="option">The option.</param>
        /// <param name="allowed">The values it accepts.</param>
        /// <returns>The values in lower case, or null when the option was not given.</returns>
        public static List<string> GetList(CommandLine commandLine, string option, string[] allowed)
        {
            string value = commandLine[option];
            if (value == null)
            {
                return null;
            }

            // Each item is trimmed and lower-cased first: "Security, critical,security" gives
            // security, critical, security, all allowed, and Distinct then returns security and
            // critical. A trailing comma gives an empty item, which is not allowed and throws with
            // ''.
            var values = value.Split(',').Select(item => item.Trim().ToLowerInvariant()).ToList();
            string wrong = values.FirstOrDefault(item => !allowed.Contains(item));
            if (wrong != null)
            {
                throw new InvalidArgumentsException($"The value '{wrong}' of -{option} is not valid. Expected value(s): ({string.Join(",", allowed)})");
            }

            return values.Distinct().ToList();
        }

        /// <summary>
        /// Reads -catalogLocation: the catalog files separated by ';'.
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <returns>The full paths or URIs, or null when the option was not given.</returns>
        public static List<string> GetCatalogLocations(CommandLine commandLine)
        {
            string value = commandLine[O.CatalogLocation];
            if (value == null)
            {
                return null;
            }

            var locations = new List<string>();
            // Empty and blank entries are dropped, so "a.xml;;b.cab" gives two locations.
            foreach (string path in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(item => item.Trim()).Where(item => item.Length > 0))
            {
                // embeddedPath is what is stored: the full local path or the absolute URI.
                var result = FilePathUtility.ValidateFilePath(path, out string embeddedPath, out bool isRemote, out _, true, _CatalogExtensions, null);
                if (result != FilePathUtility.PathValidationResult.Success)
                {
                    throw new InvalidArgumentsException($"The catalog location '{path}' of -{O.CatalogLocation} is not valid ({DescribePathResult(result)}).");
                }

                // A remote URI has no local folder, so only local paths are tested against the
                // reserved folders.
                if (!isRemote)
                {
                    ValidateNotReserved(embeddedPath, O.CatalogLocation);
                }

                locations.Add(embeddedPath);
            }

            // A value such as ";" or " " leaves no location and is refused here instead of being
            // returned as an empty list.
            if (locations.Count == 0)
            {
                throw new InvalidArgumentsException($"The option -{O.CatalogLocation} requires a file path.");
            }

            return locations;
        }

        /// <summary>
        /// Reads a file option that may also name a remote file (-driverLibraryLocation).
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <param name="option">The option.</param>
        /// <returns>The full local path or the absolute URI, or null when the option was not given.</returns>
        public static string GetFileLocation(CommandLine commandLine, string option)
        {
            string value = commandLine[option];
            if (value == null)
            {
                return null;
            }

            // The validation result is not checked here; for -driverLibraryLocation, ValidateFile
            // has already refused a failing path during Validate.
            FilePathUtility.ValidateFilePath(value.Trim(), out string embeddedPath, out _, out _, false, null, null);
            return embeddedPath;
        }

        /// <summary>
        /// Reads a file or folder option as a full path.
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <param name="option">The option.</param>
        /// <returns>The full path, or null when the option was not given.</returns>
        public static string GetFullPath(CommandLine commandLine, string option)
        {
            string value = commandLine[option];
            // Path.GetFullPath resolves a relative value against the process's current directory.
            return value == null ? null : Path.GetFullPath(value.Trim());
        }

        /// <summary>
        /// Reads -scheduleAction.
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <returns>The automation mode, or null when the option was not given.</returns>
        public static AutomationModes? GetScheduleAction(CommandLine commandLine)
        {
            string value = commandLine[O.ScheduleAction];
            if (value == null)
            {
                return null;
            }

            if (_ScheduleActions.TryGetValue(value.Trim(), out AutomationModes mode))
            {
                return mode;
            }

            throw new InvalidArgumentsException($"The value '{value}' of -{O.ScheduleAction} is not valid. Expected value(s): <NotifyAvailableUpdates | DownloadAndNotify | DownloadInstallAndNotify>");
        }

        /// <summary>
        /// Reads -scheduleWeekly: <c>Day,HH:MM</c>.
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <param name="day">The day of the week.</param>
        /// <param name="time">The time of day.</param>
        /// <returns>True when the option was given.</returns>
        public static bool GetWeeklySchedule(CommandLine commandLine, out DayOfWeek day, out TimeSpan time)
        {
            // The out values are set before any return, so a caller always gets Sunday and
            // midnight when the option is absent.
            day = DayOfWeek.Sunday;
            time = TimeSpan.Zero;
            string value = commandLine[O.ScheduleWeekly];
            if (value == null)
            {
                return false;
            }

            string[] parts = value.Split(',');
            // Only "Day,HH:MM" with exactly two parts is looked at: "wed,14:30" gives index 3 and
            // 14:30. Any other part count sets the index to -1.
            int dayIndex = parts.Length == 2 ? Array.FindIndex(_Days, item => string.Equals(item, parts[0].Trim(), StringComparison.OrdinalIgnoreCase)) : -1;
            // When dayIndex is -1 the test stops there, so parts[1] is not read for a value
            // without a comma.
            if (dayIndex < 0 || !TryParseTime(parts[1], out time))
            {
                throw new InvalidArgumentsException($"The value '{value}' of -{O.ScheduleWeekly} is not valid. Expected value(s): Day [< Sun | Mon | Tue | Wed | Thu | Fri | Sat >],Time[00:00(24 hr format, 15 mins increment)]");
            }

            day = (DayOfWeek)dayIndex;
            return true;
        }

        /// <summary>
        /// Reads -scheduleMonthly: <c>1-31,HH:MM</c>.
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <param name="dayOfMonth">The day of the month.</param>
        /// <param name="time">The time of day.</param>
        /// <returns>True when the option was given.</returns>
        public static bool GetMonthlySchedule(CommandLine commandLine, out int dayOfMonth, out TimeSpan time)
        {
            dayOfMonth = 0;
            time = TimeSpan.Zero;
            string value = commandLine[O.ScheduleMonthly];
            if (value == null)
            {
                return false;
            }

            string[] parts = value.Split(',');
            // NumberStyles.None refuses signs, spaces inside the number and separators, so "+5"
            // fails; "31,00:45" passes. Day 31 is accepted for every month here, since no month is
            // known at this point.
            if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out dayOfMonth)
                || dayOfMonth < 1 || dayOfMonth > 31 || !TryParseTime(parts[1], out time))
            {
                throw new InvalidArgumentsException($"The value '{value}' of -{O.ScheduleMonthly} is not valid. Expected value(s): Date of month [1 - 31],Time[00:00(24 hr format, 15 mins increment)]");
            }

            return true;
        }

        /// <summary>
        /// Reads -scheduledReboot.
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <returns>The minutes to wait, or null when the option was not given.</returns>
        public static RebootWaitOption? GetScheduledReboot(CommandLine commandLine)
        {
            string value = commandLine[O.ScheduledReboot];
            if (value == null)
            {
                return null;
            }

            // "15" parses and is in the list, giving RebootWaitOption 15; "10" parses but is not
            // listed and throws.
            if (int.TryParse(value.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out int minutes) && _RebootWaits.Contains(minutes))
            {
                return (RebootWaitOption)minutes;
            }

            throw new InvalidArgumentsException($"The value '{value}' of -{O.ScheduledReboot} is not valid. Expected value(s): <5|15|30|60>");
        }

        /// <summary>
        /// Reads -proxyPort: a port number, or empty to clear the port.
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <param name="port">The port, or null to clear it.</param>
        /// <returns>True when the option was given.</returns>
        public static bool GetProxyPort(CommandLine commandLine, out int? port)
        {
            port = null;
            string value = commandLine[O.ProxyPort];
            if (value == null)
            {
                return false;
            }

            // A blank value means "clear the port": the method reports the option as given but
            // leaves port null.
            if (value.Trim().Length == 0)
            {
                return true;
            }

            // NumberStyles.None also refuses "-1" at parse time; "8080" gives 8080 and "70000"
            // throws as out of range.
            if (!int.TryParse(value.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out int number) || number < 0 || number > 65535)
            {
                throw new InvalidArgumentsException($"The value '{value}' of -{O.ProxyPort} is not valid: the port must be a number from 0 to 65535.");
            }

            port = number;
            return true;
        }

        #endregion

        #region Checks

        private static void ValidateFilterOptions(CommandLine commandLine)
        {
            GetList(commandLine, O.UpdateSeverity, Severities);
            GetList(commandLine, O.UpdateType, UpdateTypes);
            GetList(commandLine, O.UpdateDeviceCategory, DeviceCategories);
        }

        private static void ValidateCatalogLocation(CommandLine commandLine, bool singlePath)
        {
            var locations = GetCatalogLocations(commandLine);
            // For example "a.xml;b.xml" with /scan reads as two locations and is refused.
            if (singlePath && locations != null && locations.Count > 1)
            {
                throw new InvalidArgumentsException($"Only one path may be specified for -{O.CatalogLocation} with the /{commandLine.Command} command.");
            }
        }

        private static void ValidateEnableDisable(CommandLine commandLine, params string[] options)
        {
            foreach (string option in options)
            {
                GetEnableDisable(commandLine, option);
            }
        }

        private static void ValidateFile(CommandLine commandLine, string option, string[] extensions)
        {
            string value = commandLine[option];
            if (value == null)
            {
                return;
            }

            // Extensions may be null, as for the encrypted password file, in which case this
            // method adds no extension list of its own.
            var result = FilePathUtility.ValidateFilePath(value.Trim(), out string embeddedPath, out bool isRemote, out _, true, extensions, null);
            if (result != FilePathUtility.PathValidationResult.Success)
            {
                throw new InvalidArgumentsException($"The file '{value}' of -{option} is not valid ({DescribePathResult(result)}).");
            }

            if (!isRemote)
            {
                ValidateNotReserved(embeddedPath, option);
            }
        }

        private static void ValidateFolder(CommandLine commandLine, string option)
        {
            string value = commandLine[option];
            if (value == null)
            {
                return;
            }

            var result = FilePathUtility.ValidateDirectoryPath(value.Trim(), out string fullPath);
            // A path that ValidateDirectoryPath accepts but that names an existing file is refused
            // as well.
            if (result != FilePathUtility.PathValidationResult.Success || File.Exists(fullPath))
            {
                throw new InvalidArgumentsException($"The folder '{value}' of -{option} is not a valid folder path.");
            }

            ValidateNotReserved(fullPath, option);
        }

        private static void ValidateOutputLog(CommandLine commandLine)
        {
            string value = commandLine[O.OutputLog];
            if (value == null)
            {
                return;
            }

            // Unlike the other file checks this passes false to ValidateFilePath, and it refuses
            // remote paths and any extension but .log.
            var result = FilePathUtility.ValidateFilePath(value.Trim(), out string embeddedPath, out bool isRemote, out _, false, new[] { ".log" }, null);
            if (result != FilePathUtility.PathValidationResult.Success || isRemote)
            {
                throw new InvalidArgumentsException($"The file '{value}' of -{O.OutputLog} is not valid: a file path with the .log extension is expected.");
            }

            // A log under FilePathUtility.RootPath skips the reserved-folder test, so it is
            // accepted even if RootPath itself lies in a reserved folder.
            if (!IsUnder(embeddedPath, FilePathUtility.RootPath))
            {
                ValidateNotReserved(embeddedPath, O.OutputLog);
            }
        }

        private static void ValidateEncryptedPassword(CommandLine commandLine)
        {
            bool inline = commandLine.Has(O.EncryptedPassword);
            bool file = commandLine.Has(O.EncryptedPasswordFile);
            // The order of the tests fixes which message wins: both sources first, then a source
            // without a key, then a key without a source, then an empty inline value, then the
            // file, and last the key strength.
            if (inline && file)
            {
                throw new InvalidArgumentsException($"The options -{O.EncryptedPassword} and -{O.EncryptedPasswordFile} cannot be used together.");
            }

            if ((inline || file) && !commandLine.Has(O.EncryptionKey))
            {
                throw new InvalidArgumentsException($"-{O.EncryptionKey} is required to be specified along with -{(inline ? O.EncryptedPassword : O.EncryptedPasswordFile)}.");
            }

            if (commandLine.Has(O.EncryptionKey) && !inline && !file)
            {
                throw new InvalidArgumentsException($"-{O.EncryptionKey} requires -{O.EncryptedPassword} or -{O.EncryptedPasswordFile} with the /{commandLine.Command} command.");
            }

            if (inline && string.IsNullOrWhiteSpace(commandLine[O.EncryptedPassword]))
            {
                throw new InvalidArgumentsException($"The option -{O.EncryptedPassword} requires the encrypted password.");
            }

            if (file)
            {
                // The password file is checked like any other file option, including the
                // reserved-folder test for a local path.
                ValidateFile(commandLine, O.EncryptedPasswordFile, null);
            }

            if (commandLine.Has(O.EncryptionKey))
            {
                ValidateEncryptionKey(commandLine[O.EncryptionKey]);
            }
        }

        private static void ValidateEncryptionKey(string key)
        {
            // "Abc123" passes: six characters, an upper-case letter, a lower-case letter and a
            // digit. "abc123" fails for lack of an upper-case letter and "Ab 1234" for the space.
            // char.IsUpper and char.IsLower count letters outside ASCII too.
            if (key == null || key.Length < 6 || key.Any(char.IsWhiteSpace) || !key.Any(char.IsUpper) || !key.Any(char.IsLower) || !key.Any(char.IsDigit))
            {
                throw new InvalidArgumentsException($"The value of -{O.EncryptionKey} is not valid: the key provided must be at least six nonwhitespace characters and include an uppercase letter, a lowercase letter, and a digit.");
            }
        }

        private static void ValidateProxyPort(CommandLine commandLine)
        {
            GetProxyPort(commandLine, out _);
        }

        private static void ValidateProxyHost(CommandLine commandLine)
        {
            string value = commandLine[O.ProxyHost];
            // Only whitespace inside the trimmed value is refused: "proxy.local" passes, "proxy
            // local" throws. The host's form is not checked any further.
            if (value != null && value.Trim().Any(char.IsWhiteSpace))
            {
                throw new InvalidArgumentsException($"The value '{value}' of -{O.ProxyHost} is not valid: a FQDN or IP address is expected.");
            }
        }

        private static void RequireOption(CommandLine commandLine, string option, string command)
        {
            if (!commandLine.Has(option))
            {
                throw new InvalidArgumentsException($"The option -{option} is required with the /{command} command.");
            }
        }

        private static bool TryParseTime(string text, out TimeSpan time)
        {
            time = TimeSpan.Zero;
            // One or two hour digits and exactly two minute digits: "9:15" gives 09:15, "9:5" does
            // not match.
            var match = Regex.Match(text.Trim(), @"^(\d{1,2}):(\d{2})$");
            if (!match.Success)
            {
                return false;
            }

            int hours = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            int minutes = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
            // Minutes must be a multiple of 15: "10:45" passes, "10:20" and "24:00" are refused.
            if (hours > 23 || minutes > 59 || minutes % 15 != 0)
            {
                return false;
            }

            time = new TimeSpan(hours, minutes, 0);
            return true;
        }

        private static string DescribePathResult(FilePathUtility.PathValidationResult result)
        {
            // Results without a case of their own, success included, fall back to the general
            // text.
            switch (result)
            {
                case FilePathUtility.PathValidationResult.FileNotFound: return "the file does not exist";
                case FilePathUtility.PathValidationResult.InvalidExtension: return "the file type is not supported";
                case FilePathUtility.PathValidationResult.DirectoryNotFound: return "the folder does not exist";
                case FilePathUtility.PathValidationResult.AccessDenied: return "access is denied";
                default: return "not a valid path";
            }
        }

        #endregion

        #region Reserved folders

        /// <summary>
        /// Refuses the folders that the usage text reserves for system use: C:\Windows, C:\Program Files,
        /// C:\Program Files (x86), C:\Users\Public and the "Microsoft" and "Windows" sub-folders of the user's roaming and
        /// local application data and profile folders.
        /// </summary>
        private static void ValidateNotReserved(string fullPath, string option)
        {
            if (IsReservedPath(fullPath))
            {
                throw new InvalidArgumentsException($"The path '{fullPath}' of -{option} is in a folder reserved for system use.");
            }
        }

        /// <summary>
        /// Determines whether a path lies in a folder reserved for system use.
        /// </summary>
        /// <param name="fullPath">The full path.</param>
        /// <returns>True when the path is reserved.</returns>
        public static bool IsReservedPath(string fullPath)
        {
            // Normalize makes "C:/Windows/" into "c:\windows", so the literals below can be
            // compared with ordinal equality.
            string path = Normalize(fullPath);
            var reserved = new List<string> { @"c:\windows", @"c:\program files", @"c:\program files (x86)", @"c:\users\public" };
            // The real folders are added as well, since they may lie on another drive than C:;
            // folders the system reports as empty are dropped so that an empty string matches
            // nothing.
            reserved.AddRange(new[] { Environment.SpecialFolder.Windows, Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86 }
                .Select(Environment.GetFolderPath).Where(folder => !string.IsNullOrEmpty(folder)).Select(Normalize));

            // "c:\windows\temp\x.log" is under "c:\windows", but "c:\windowsold" is not, because
            // IsUnderNormalized requires the folder name to be followed by a backslash.
            if (reserved.Any(folder => IsUnderNormalized(path, folder)))
            {
                return true;
            }

            if (Regex.IsMatch(path, @"^c:\\users\\[^\\]+\\(appdata\\(roaming|local)\\)?(microsoft|windows)(\\|$)"))
            {
                return true;
            }

            var userFolders = new[] { Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolder.UserProfile }
                .Select(Environment.GetFolderPath).Where(folder => !string.IsNullOrEmpty(folder)).Select(Normalize);
            // The same rule for the current user's own folders wherever they are, for example a
            // profile on another drive.
            return userFolders.Any(folder => IsUnderNormalized(path, folder + @"\microsoft") || IsUnderNormalized(path, folder + @"\windows"));
        }

        private static bool IsUnder(string path, string folder)
        {
            // Both sides are normalized here, so callers may pass paths with any casing or
            // slashes.
            return IsUnderNormalized(Normalize(path), Normalize(folder));
        }

        private static bool IsUnderNormalized(string path, string folder)
        {
            // The prefix test appends a backslash, so a folder matches itself and its contents but
            // not a sibling whose name merely starts the same way.
            return path == folder || path.StartsWith(folder + @"\", StringComparison.Ordinal);
        }

        private static string Normalize(string path)
        {
            // Trailing backslashes are removed so that "c:\windows\" and "c:\windows" compare
            // equal.
            return path.Replace('/', '\\').TrimEnd('\\').ToLowerInvariant();
        }

        #endregion
    }
}
