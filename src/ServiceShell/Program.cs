/*
 * Entry point of the service process. It sets up debug and event-log logging and loads
 * configuration and registry-backed settings. It secures the service and client folders, creates
 * the service registry keys and switches on file logging. Then it hooks unhandled exceptions and
 * runs Main under the service runtime. A failure in any step is logged as fatal and the process
 * returns without running the service.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime;
using System.ServiceProcess;

namespace Torritix.Obviria.ServiceShell
{
    static class Program
    {
        static readonly ILog _Logger = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// MultiDomain loading lets assemblies be shared across AppDomains, which this process
        /// creates for module validation and for each module.
        /// </summary>
        [LoaderOptimization(LoaderOptimization.MultiDomain)]
        public static void Main()
        {
            // Any exception here is logged and swallowed, so a setup failure ends Main without
            // starting the service.
            try
            {
                // Setup for DebugView.
                ConfigureLogManager.DebugSetup();

                // Setup for EventLog.
                ConfigureLogManager.EventLogSetUp();
                _Logger.Debug("Service start");

                ConfigureConfiguration.Default();

                // Setup for Registry.
                ConfigManager.Configure(typeof(UserSettings.Configuration.Settings),
                    new CacheProvider(
                        UserSettings.Configuration.SettingsStorage.SettingsRegistryStorage),
                    forceReload: true);

                // Secure the service root folder.
                _Logger.Debug("Service secure root folder");
                // Failing to secure the service root folder is treated as fatal and throws into
                // the catch below, so the service never runs.
                if (!SecureFileUtility.SecureDirectoryTree(new DirectoryInfo(FilePathUtility.UpdateServiceFullPath), true, true))
                {
                    throw new Exception("Failed to Secure the service root folder");
                }

                // Secure the Client Folder
                _Logger.Debug("Service update client folder");
                // Unlike the root folder, the result of securing the clients folder is not checked
                // here.
                SecureFileUtility.SetExplicitSecurity(FilePathUtility.ClientsPath, FilePathUtility.RootPath);

                RegistryStorage.CreateServiceRegistryKeys("HKLM\\SOFTWARE\\TORRITIX\\UpdateService\\Service");
                RegistryStorage.CreateServiceRegistryKeys("HKLM\\SOFTWARE\\TORRITIX\\UpdateService\\Common");

                // Setup for TXT.
                _Logger.Debug("Service configure main log");
                // File logging is set up only after folders and registry keys exist, and before
                // the secure-folder results are reported.
                ConfigureLogManager.LogFileSetup();

                // Report results of Secure File Directory Tree.
                SecureFileUtility.ReportSecureDirectoryTreeResults(_Logger, FilePathUtility.UpdateServiceFullPath);

                // Attached just before ServiceBase.Run so exceptions from service callbacks in
                // this domain are logged.
                AppDomain.CurrentDomain.UnhandledException += MainAppDomain_UnhandledException;

                // Run as a Windows service.
                ServiceBase.Run(new ServiceBase[] { new Main() });
            }
            catch (Exception exception)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                _Logger.Fatal(exception.Message, exception);
            }
        }

        /// <summary>
        /// Breaks into an attached debugger and logs the exception at debug level; non-Exception
        /// objects are ignored.
        /// </summary>
        private static void MainAppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

            Exception exception = e.ExceptionObject as Exception;

            if (exception != null)
            {
                _Logger.Debug("Main Domain Unhandled Exception", exception);
            }
        }
    }
}
