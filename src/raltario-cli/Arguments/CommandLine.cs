/*
 * Turns the program's argument array into one command and a set of named options, checking only
 * the syntax against the fixed name tables declared here. Parse walks the arguments once. A token
 * starting with '/' picks the command; a token starting with '-' adds an option. Both are matched
 * regardless of case and stored under their canonical spelling. The command must come first, and
 * at most one is allowed. Afterwards, Has, the indexer and IsHelpRequested only read the stored
 * state, so callers must look up names by the constants below.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.RALTARIO.CLI.Arguments
{
    /// <summary>
    /// The parsed command line <c>raltario-cli /&lt;command&gt; [-&lt;option&gt;=&lt;value&gt;]...</c>: one command and its
    /// options, each by the name the usage text gives it (names are matched regardless of case).
    /// </summary>
    public sealed class CommandLine
    {
        #region Names

        /// <summary>The commands.</summary>
        public static class Commands
        {
            /// <summary>
            /// These constants are the canonical spellings: Parse stores the matching constant,
            /// never the user's casing, so "/SCAN" yields Command equal to Scan.
            /// </summary>
            public const string Help = "help";
            public const string QuestionMark = "?";
            public const string Version = "version";
            public const string Scan = "scan";
            public const string ApplyUpdates = "applyUpdates";
            public const string DriverInstall = "driverInstall";
            public const string Configure = "configure";
            public const string GenerateEncryptedPassword = "generateEncryptedPassword";

            /// <summary>Every command.</summary>
            public static readonly string[] All = { Help, QuestionMark, Version, Scan, ApplyUpdates, DriverInstall, Configure, GenerateEncryptedPassword };
        }

        /// <summary>The options.</summary>
        public static class Options
        {
            /// <summary>
            /// Help and QuestionMark exist both as commands and as value-less options, which is why
            /// IsHelpRequested tests both forms.
            /// </summary>
            public const string Help = "help";
            public const string QuestionMark = "?";
            public const string CatalogLocation = "catalogLocation";
            public const string DefaultSourceLocation = "defaultSourceLocation";
            public const string UpdateSeverity = "updateSeverity";
            public const string UpdateType = "updateType";
            public const string UpdateDeviceCategory = "updateDeviceCategory";
            public const string Report = "report";
            public const string Silent = "silent";
            public const string OutputLog = "outputLog";
            public const string Reboot = "reboot";
            public const string AutoSuspendBitLocker = "autoSuspendBitLocker";
            public const string EncryptionKey = "encryptionKey";
            public const string EncryptedPassword = "encryptedPassword";
            public const string EncryptedPasswordFile = "encryptedPasswordFile";
            public const string DriverLibraryLocation = "driverLibraryLocation";
            public const string ImportSettings = "importSettings";
            public const string ExportSettings = "exportSettings";
            public const string LockSettings = "lockSettings";
            public const string BiosPassword = "biosPassword";
            public const string AdvancedDriverRestore = "advancedDriverRestore";
            public const string DownloadLocation = "downloadLocation";
            public const string UserConsent = "userConsent";
            public const string CustomProxy = "customProxy";
            public const string ProxyAuthentication = "proxyAuthentication";
            public const string ProxyHost = "proxyHost";
            public const string ProxyPort = "proxyPort";
            public const string ProxyUsername = "proxyUsername";
            public const string ProxyPassword = "proxyPassword";
            public const string ScheduleAction = "scheduleAction";
            public const string ScheduleWeekly = "scheduleWeekly";
            public const string ScheduleMonthly = "scheduleMonthly";
            public const string ScheduleManual = "scheduleManual";
            public const string ScheduleAuto = "scheduleAuto";
            public const string ScheduledReboot = "scheduledReboot";
            public const string RestoreDefaults = "restoreDefaults";
            public const string Password = "password";
            public const string OutputPath = "outputPath";

            /// <summary>The options that take no value.</summary>
            public static readonly string[] WithoutValue = { Help, QuestionMark, Silent, ScheduleManual, ScheduleAuto, RestoreDefaults };

            /// <summary>Every option.</summary>
            public static readonly string[] All =
            {
                Help, QuestionMark, CatalogLocation, DefaultSourceLocation, UpdateSeverity, UpdateType, UpdateDeviceCategory,
                Report, Silent, OutputLog, Reboot, AutoSuspendBitLocker, EncryptionKey, EncryptedPassword, EncryptedPasswordFile,
                DriverLibraryLocation, ImportSettings, ExportSettings, LockSettings, BiosPassword, AdvancedDriverRestore,
                DownloadLocation, UserConsent, CustomProxy, ProxyAuthentication, ProxyHost, ProxyPort, ProxyUsername,
                ProxyPassword, ScheduleAction, ScheduleWeekly, ScheduleMonthly, ScheduleManual, ScheduleAuto, ScheduledReboot,
                RestoreDefaults, Password, OutputPath,
            };
        }

        #endregion

        /// <summary>
        /// Keys are always the canonical names from Options.All and the comparer is ordinal, so
        /// Has("proxyhost") is false even after "-PROXYHOST=x" was parsed; callers must pass the
        /// constants. Options listed in WithoutValue are stored with a null value.
        /// </summary>
        private readonly Dictionary<string, string> _Options = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// Instances come only from Parse, so Command and the options always satisfy its syntax
        /// rules.
        /// </summary>
        private CommandLine()
        {
        }

        /// <summary>
        /// Gets the command (one of <see cref="Commands.All"/>), or null when the command line holds only -help or -?.
        /// </summary>
        public string Command { get; private set; }

        /// <summary>
        /// Gets the names of the options given, in order.
        /// </summary>
        public IEnumerable<string> OptionNames => _Options.Keys;

        /// <summary>
        /// Gets a value indicating whether the usage is asked for (/help, /?, -help or -?).
        /// </summary>
        public bool IsHelpRequested =>
            Command == Commands.Help || Command == Commands.QuestionMark || Has(Options.Help) || Has(Options.QuestionMark);

        /// <summary>
        /// Determines whether the option was given.
        /// </summary>
        /// <param name="option">The option name.</param>
        /// <returns>True when the option was given.</returns>
        public bool Has(string option) => _Options.ContainsKey(option);

        /// <summary>
        /// Gets the value of an option, or null when it was not given.
        /// </summary>
        /// <param name="option">The option name.</param>
        public string this[string option] => _Options.TryGetValue(option, out string value) ? value : null;

        /// <summary>
        /// Parses the arguments: one command (/name), then options (-name or -name=value); syntax only.
        /// </summary>
        /// <param name="args">The arguments of the program.</param>
        /// <returns>The command line.</returns>
        /// <exception cref="InvalidArgumentsException">The arguments break the syntax.</exception>
        public static CommandLine Parse(string[] args)
        {
            var commandLine = new CommandLine();
            // An empty argument list is rejected here, before the loop, with the same message used
            // when only options other than help were given.
            if (args == null || args.Length == 0)
            {
                throw new InvalidArgumentsException("No command was specified. Use /help to display the usage information.");
            }

            foreach (string argument in args)
            {
                if (argument.StartsWith("/", StringComparison.Ordinal))
                {
                    // A lone "/" gives an empty name, which matches no command and is rejected
                    // below.
                    string name = argument.Substring(1);
                    // The search returns the constant, not the typed text, keeping Command
                    // canonical.
                    string command = Commands.All.FirstOrDefault(item => string.Equals(item, name, StringComparison.OrdinalIgnoreCase));
                    if (command == null)
                    {
                        throw new InvalidArgumentsException($"The command '{argument}' is not valid. Use /help to display the usage information.");
                    }

                    // Any second command is refused, even a repeat of the same one, such as "/scan
                    // /Scan".
                    if (commandLine.Command != null)
                    {
                        throw new InvalidArgumentsException($"Only one command may be specified; found /{commandLine.Command} and {argument}.");
                    }

                    // Command-before-options is enforced here: "-silent /scan" fails on "/scan"
                    // because an option is already stored.
                    if (commandLine._Options.Count > 0)
                    {
                        throw new InvalidArgumentsException($"The command {argument} must be specified before its options.");
                    }

                    commandLine.Command = command;
                }
                else if (argument.StartsWith("-", StringComparison.Ordinal))
                {
                    // Only the first '=' splits the token, so the value may itself contain '='.
                    // For example, "-proxyHost=a=b" gives separator 10, name "proxyHost" and value
                    // "a=b".
                    int separator = argument.IndexOf('=');
                    string name = separator < 0 ? argument.Substring(1) : argument.Substring(1, separator - 1);
                    // "-report=" produces the empty string, not null, so it counts as a given
                    // value. This satisfies a value-taking option, but "-silent=" is rejected as
                    // having a value.
                    string value = separator < 0 ? null : argument.Substring(separator + 1);
                    // A lone "-" or "-=x" yields an empty name and fails this lookup.
                    string option = Options.All.FirstOrDefault(item => string.Equals(item, name, StringComparison.OrdinalIgnoreCase));
                    if (option == null)
                    {
                        throw new InvalidArgumentsException($"The option '-{name}' is not valid. Use /help to display the usage information.");
                    }

                    // The duplicate check uses the canonical key, so "-silent -Silent" is caught.
                    if (commandLine._Options.ContainsKey(option))
                    {
                        throw new InvalidArgumentsException($"The option -{option} was specified more than once.");
                    }

                    // The ordinal Contains suffices because option already holds the canonical
                    // spelling.
                    bool takesNoValue = Options.WithoutValue.Contains(option);
                    if (takesNoValue && value != null)
                    {
                        throw new InvalidArgumentsException($"The option -{option} does not take a value.");
                    }

                    if (!takesNoValue && value == null)
                    {
                        throw new InvalidArgumentsException($"The option -{option} requires a value: -{option}=<value>.");
                    }

                    // Since flag options store null, the indexer returns null both for an absent
                    // option and for a given flag; use Has to test flags.
                    commandLine._Options[option] = value;
                }
                else
                {
                    // Any token without a prefix is rejected, so values must be attached with '=':
                    // "-proxyHost host" fails on "host".
                    throw new InvalidArgumentsException($"'{argument}' is neither a command (/<command>) nor an option (-<option>=<value>).");
                }
            }

            // A missing command is tolerated only when -help or -? was given. For example, {"-?"}
            // returns a command line whose Command is null and whose IsHelpRequested is true.
            if (commandLine.Command == null && !commandLine.IsHelpRequested)
            {
                throw new InvalidArgumentsException("No command was specified. Use /help to display the usage information.");
            }

            // The result has passed syntax checks only; whether the options fit the command is not
            // checked here.
            return commandLine;
        }
    }
}
