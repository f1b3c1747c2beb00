using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Torritix.App.Core.Configuration;
using Torritix.App.Core.ServiceAccessor;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.RemoteStorage;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.FrameworkCore.Cryptography;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Logger.Appender;
using Torritix.Obviria.Logger.Filter;
using Torritix.Obviria.Logger.Layout;
using Torritix.Obviria.Update;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.RALTARIO.CLI.Arguments;
using Torritix.RALTARIO.CLI.Log;
using Torritix.RALTARIO.CLI.Operations;
using CommonCfg = Torritix.Obviria.ServiceShell.Configuration.CommonCfg;
using O = Torritix.RALTARIO.CLI.Arguments.CommandLine.Options;

namespace Torritix.RALTARIO.CLI
{
    /// <summary>
    /// raltario-cli: <c>raltario-cli /&lt;command&gt; [-&lt;option&gt;=&lt;value&gt;]...</c> as <see cref="UsageInformation.Usage"/>
    /// describes it. The exit code is <see cref="ReturnCode"/>.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Singleton logger.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// The registry key of the client preferences (<see cref="RALTARIOCfg"/>), as the GUI configures it.
        /// </summary>
        private const string RALTARIO_CFG_REGISTRY_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\UpdateService\Clients\CommandUpdate\Preferences\Cfg";

        /// <summary>
        /// The options whose values are passwords or keys: the log shows them without their values.
        /// </summary>
        private static readonly string[] SecretOptions = { O.Password, O.EncryptionKey, O.EncryptedPassword, O.BiosPassword, O.ProxyPassword };

        /// <summary>
        /// Volatile because the Ctrl+C handler writes it on another thread while the running
        /// operation reads it.
        /// </summary>
        private static volatile bool _IsCancellationRequested;

        /// <summary>
        /// Volatile because the indicator thread reads it in its loop and must see the false that
        /// ends the turning bar.
        /// </summary>
        private static volatile bool _IsCommandRunning;

        private static bool _IsSilent;

        /// <summary>
        /// The failure of the security handshake with the service, or null when it succeeded.
        /// </summary>
        private static Exception _ServiceInitializationError;

        /// <summary>
        /// Gets or sets the exit code of the command.
        /// </summary>
        public static ReturnCodes ReturnCode { get; set; } = ReturnCodes.Normal;

        /// <summary>
        /// Gets a value indicating whether the user asked to cancel the command (Ctrl+C).
        /// </summary>
        public static bool IsCancellationRequested => _IsCancellationRequested;

        /// <summary>
        /// Gets or sets a value indicating whether the system is rebooted when the command ends (a reboot is required
        /// and -reboot=enable was given).
        /// </summary>
        public static bool CanDoReboot { get; set; }

        /// <summary>
        /// The entry point.
        /// </summary>
        /// <param name="args">The command and its options.</param>
        /// <returns>The exit code (<see cref="ReturnCodes"/>).</returns>
        public static int Main(string[] args)
        {
            // Hooked before anything else runs, so every assembly load of the whole run can go
            // through ResolveStandIns.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveStandIns;
            ConfigureLog();
            // Secret values are masked before logging, e.g. -encryptionKey=abc is logged as
            // -encryptionKey=***.
            _Logger.Info("raltario-cli started: " + string.Join(" ", args.Select(HideSecret)));

            CommandLine commandLine;
            try
            {
                // CliLog is first set up without the output log, so validation errors still reach
                // the console. It is set up again once the -outputLog path has passed validation.
                commandLine = CommandLine.Parse(args);
                _IsSilent = commandLine.Has(O.Silent);
                CliLog.Initialize(_IsSilent, null);
                ArgumentValidator.Validate(commandLine);
                CliLog.Initialize(_IsSilent, ArgumentValidator.GetFullPath(commandLine, O.OutputLog));
            }
            catch (InvalidArgumentsException e)
            {
                CliLog.LogInfo("Error: " + e.Message, true, true);
                _Logger.Info("raltario-cli ended with " + ReturnCodes.InvalidArguments);
                LogManager.Shutdown();
                return (int)ReturnCodes.InvalidArguments;
            }

            try
            {
                RunCommand(commandLine);
            }
            catch (InvalidArgumentsException e)
            {
                CliLog.LogInfo("Error: " + e.Message, true, true);
                ReturnCode = ReturnCodes.InvalidArguments;
            }
            catch (Exception e)
            {
                CliLog.LogDebug("An exception has occurred.", e);
                CliLog.LogInfo("The command ended due to an unknown error.", true, true);
                ReturnCode = ReturnCodes.FatalError;
            }
            finally
            {
                // Runs even when the command throws, so the indicator thread stops and the client
                // handler from SetupServiceConfiguration is always disposed.
                _IsCommandRunning = false;
                UpdateCliModel.ClientHandler?.Dispose();
                UpdateCliModel.ClientHandler = null;
            }

            _Logger.Info("raltario-cli ended with " + ReturnCode);
            LogManager.Shutdown();
            return (int)ReturnCode;
        }

        /// <summary>
        /// Shows that the command is working: a turning bar on the console while the command runs (not with -silent nor
        /// when the output is redirected).
        /// </summary>
        public static void ShowWorkingIndicator()
        {
            // Set even with -silent, so the flag always reflects the command. RunCommand and Main
            // clear it.
            _IsCommandRunning = true;
            if (_IsSilent || Console.IsOutputRedirected)
            {
                return;
            }

            var thread = new Thread(() =>
            {
                const string frames = @"|/-\";
                for (int i = 0; _IsCommandRunning; i++)
                {
                    // Shares the lock with CliLog so a frame never lands inside a log line. The
                    // "\b" puts the cursor back, so each frame overwrites the last: one full turn
                    // every second.
                    lock (CliLog.ConsoleLock)
                    {
                        Console.Write(frames[i % frames.Length] + "\b");
                    }

                    Thread.Sleep(250);
                }
            })
            {
                // A background thread, so it never keeps the process alive after Main returns.
                IsBackground = true,
                Name = "WorkingIndicator",
            };
            thread.Start();
        }

        /// <summary>
        /// Gets the name and version of the program.
        /// </summary>
        /// <returns>The version line.</returns>
        public static string GetVersion()
        {
            return "Torritix Command | Update Command Line Interface Version " + typeof(Program).Assembly.GetName().Version;
        }

        /// <summary>
        /// Runs the command of a valid command line.
        /// </summary>
        private static void RunCommand(CommandLine commandLine)
        {
            // Help, /version and /generateEncryptedPassword need neither the service nor the
            // settings.
            if (commandLine.IsHelpRequested)
            {
                Console.Write(UsageInformation.Usage());
                return;
            }

            switch (commandLine.Command)
            {
                case CommandLine.Commands.Version:
                    Console.WriteLine(GetVersion());
                    return;

                case CommandLine.Commands.GenerateEncryptedPassword:
                    new GenerateEncryptedPasswordConsole(commandLine).Run();
                    return;

                case CommandLine.Commands.ApplyUpdates:
                    // The password is checked before connecting, so a wrong key ends with
                    // EncryptedPasswordMismatchError without touching the service.
                    if (!CheckEncryptedPassword(commandLine))
                    {
                        return;
                    }

                    break;
            }

            SetupServiceConfiguration();

            // /configure goes on without the service. Every other command stops here with
            // ServiceIsStopped.
            if (commandLine.Command != CommandLine.Commands.Configure
                && (ServiceBlockedException.IsExceptionServiceInit(_ServiceInitializationError)
                    || ExceptionUtility.CheckExceptionType<SocketException>(_ServiceInitializationError, out _)))
            {
                // The service's endpoints are not there (under Mono a refused connection): the service is not running.
                CliLog.LogInfo(Constants.MSG_SERVICE_STOPPED_ERROR, true, true);
                ReturnCode = ReturnCodes.ServiceIsStopped;
                return;
            }

            // Hooked only for commands that work with the service. Before this point Ctrl+C has
            // its default effect.
            Console.CancelKeyPress += Console_CancelKeyPress;

            CreateConsole(commandLine).Run();
            // Stops the turning bar before the reboot messages. CanDoReboot is set by the command
            // during Run.
            _IsCommandRunning = false;

            if (CanDoReboot)
            {
                CliLog.LogInfo("Rebooting the system...", false, true);
                if (!WindowsManagement.DoSystemRestart())
                {
                    CliLog.LogInfo("The system could not be rebooted. Please reboot the system to complete the process.", false, true);
                }
            }
        }

        /// <summary>
        /// Creates the console of a command that works with the service and the settings.
        /// </summary>
        private static IConsoleProcess CreateConsole(CommandLine commandLine)
        {
            switch (commandLine.Command)
            {
                case CommandLine.Commands.Scan:
                    return new ScanConsole(
                        CommandLineFilter.GetFilter(commandLine),
                        GetCatalogUri(commandLine),
                        ArgumentValidator.GetEnableDisable(commandLine, O.DefaultSourceLocation),
                        ArgumentValidator.GetFullPath(commandLine, O.Report));

                case CommandLine.Commands.ApplyUpdates:
                    return new ApplyUpdatesConsole(
                        CommandLineFilter.GetFilter(commandLine),
                        GetCatalogUri(commandLine),
                        ArgumentValidator.GetEnableDisable(commandLine, O.Reboot) ?? false,
                        ArgumentValidator.GetEnableDisable(commandLine, O.AutoSuspendBitLocker) ?? (bool)Settings.General.SuspendBitLocker,
                        GetEncryptedPassword(commandLine) ?? string.Empty,
                        commandLine[O.EncryptionKey] ?? string.Empty,
                        ArgumentValidator.GetEnableDisable(commandLine, O.DefaultSourceLocation));

                case CommandLine.Commands.DriverInstall:
                    string cab = ArgumentValidator.GetFileLocation(commandLine, O.DriverLibraryLocation);
                    return new DriverInstallConsole(
                        cab == null ? null : new Uri(cab),
                        ArgumentValidator.GetEnableDisable(commandLine, O.Reboot) ?? false);

                case CommandLine.Commands.Configure:
                    return new ConfigureConsole(commandLine);

                default:
                    throw new InvalidArgumentsException($"The command /{commandLine.Command} is not valid.");
            }
        }

        /// <summary>
        /// The encrypted BIOS password of -encryptedPassword or of the file of -encryptedPasswordFile, or null.
        /// </summary>
        private static string GetEncryptedPassword(CommandLine commandLine)
        {
            // The file wins over -encryptedPassword. Its text is trimmed so a trailing line break
            // is not part of the password.
            return commandLine.Has(O.EncryptedPasswordFile)
                ? File.ReadAllText(ArgumentValidator.GetFullPath(commandLine, O.EncryptedPasswordFile)).Trim()
                : commandLine[O.EncryptedPassword];
        }

        /// <summary>
        /// Refuses an encrypted BIOS password that the encryption key does not decrypt.
        /// </summary>
        /// <returns>True when no encrypted password is given or the key matches it.</returns>
        private static bool CheckEncryptedPassword(CommandLine commandLine)
        {
            string encryptedPassword = GetEncryptedPassword(commandLine);
            // Null means neither password option was given. The key is passed as given, possibly
            // null.
            if (encryptedPassword == null || PasswordEncryption.IsMatchingKey(encryptedPassword, commandLine[O.EncryptionKey]))
            {
                return true;
            }

            CliLog.LogInfo("Error: The encrypted password does not match the encryption key provided.", true, true);
            ReturnCode = ReturnCodes.EncryptedPasswordMismatchError;
            return false;
        }

        /// <summary>
        /// The catalog of -catalogLocation (one path with /scan and /applyUpdates), or null.
        /// </summary>
        private static Uri GetCatalogUri(CommandLine commandLine)
        {
            var locations = ArgumentValidator.GetCatalogLocations(commandLine);
            // Only the first location is used.
            return locations == null ? null : new Uri(locations[0]);
        }

        /// <summary>
        /// Connects the CLI to the service and its settings, in the order the GUI does (App.SetupServiceConfiguration):
        /// the common settings (binding), the security handshake with the service modules, the client preferences and
        /// the user settings, then the service state monitor client.
        /// </summary>
        private static void SetupServiceConfiguration()
        {
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            ConfigManager.Configure(typeof(CommonCfg), new FirstReadLastWriteSelector(
                new XmlFileStorage(Path.Combine(folder, Torritix.App.Core.Configuration.CommonCfg.GLOBAL_CFG_FILENAME)),
                new RegistryStorage(CommonCfg.REGISTRY_STORAGE_CFG_LOCATION)), true);
            _Logger.Info("Initialized to use " + CommonCfg.BindingMode);

            try
            {
                // A failure is kept in _ServiceInitializationError rather than thrown, so
                // RunCommand can decide per command.
                ServiceInitialization.InitService();
            }
            catch (Exception e)
            {
                // The settings do not go through the service, so /configure goes on; the other commands need it.
                CliLog.LogDebug("The service security could not be initialized; the service may not be running.", e);
                _ServiceInitializationError = e;
            }

            // Configured whatever the outcome of the handshake, since /configure needs these
            // settings without the service.
            ConfigManager.Configure(typeof(RALTARIOCfg), new WriteThroughCacheProvider(new RemoteRegistryStorage(RALTARIO_CFG_REGISTRY_KEY)), true);
            ConfigManager.Configure(typeof(Settings), new WriteThroughCacheViewProvider(SettingsStorage.RemoteSettingsRegistryStorage), true);
            // Runs only after Settings has been configured on the line above.
            Settings.RetireOldCatalogsPathSetting();

            StateMonitorFactory.CreateClientInstance();
            // Disposed and cleared in Main's finally.
            UpdateCliModel.ClientHandler = new SupportAssistClientHandler();
        }

        /// <summary>
        /// Writes the CLI's own log (details, exceptions) beside the GUI's client log.
        /// </summary>
        private static void ConfigureLog()
        {
            // The inter-process lock lets several CLI instances write the same file. The filter
            // keeps every level from Debug to Fatal.
            LogManager.Configure(typeof(Program).Assembly, new FileAppender
            {
                File = Path.Combine(FilePathUtility.ClientsPath, "CommandUpdate", "Log", "raltario-cli.log"),
                LockingModel = new FileAppender.InterProcessLock(),
                Layout = new PatternLayout(PatternLayout.DefaultPattern),
                FilterList = { new LevelRangeFilter { LogLevelMin = LogLevel.Debug, LogLevelMax = LogLevel.Fatal } },
            });
        }

        /// <summary>
        /// Returns an argument for the log: an option of <see cref="SecretOptions"/> without its value.
        /// </summary>
        private static string HideSecret(string argument)
        {
            int separator = argument.IndexOf('=');
            // Only arguments starting with '-' that have a name before the first '=' are masked.
            // Names match case-insensitively, and everything after that '=' is hidden.
            bool isSecret = argument.StartsWith("-", StringComparison.Ordinal) && separator > 0
                && SecretOptions.Any(option => string.Equals(option, argument.Substring(1, separator - 1), StringComparison.OrdinalIgnoreCase));
            return isSecret ? argument.Substring(0, separator + 1) + "***" : argument;
        }

        /// <summary>
        /// Hands out the stand-in of WPF's PresentationFramework (stubs/PresentationFramework) where WPF is missing
        /// (Mono): the client preferences (<see cref="RALTARIOCfg"/>) name its WindowState type.
        /// </summary>
        private static Assembly ResolveStandIns(object sender, ResolveEventArgs args)
        {
            // Returning null leaves every other assembly to the normal resolution.
            if (new AssemblyName(args.Name).Name != "PresentationFramework")
            {
                return null;
            }

            string standIn = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "Torritix.Stubs.PresentationFramework.dll");
            return File.Exists(standIn) ? Assembly.LoadFrom(standIn) : null;
        }

        /// <summary>
        /// Ctrl+C: asks the running operation to cancel and lets the command end by itself.
        /// </summary>
        private static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            // Keeps the process alive so the command can end by itself and set its own exit code.
            // A second Ctrl+C does nothing more.
            e.Cancel = true;
            if (_IsCancellationRequested)
            {
                return;
            }

            _IsCancellationRequested = true;
            CliLog.LogInfo("Cancellation requested...", false, true);
            UpdateCliModel.CancelCurrentOperation();
        }
    }
}
