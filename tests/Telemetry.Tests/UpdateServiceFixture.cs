using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.Stubs.Machine;
using Xunit;

namespace Torritix.Obviria.Telemetry.Tests
{
    /// <summary>
    /// Starts ServiceShell with Update.Principal under mono-service in a temporary folder (own registry, data folder, TCP
    /// ports, copy of the stand-in machine). Before the start it writes the settings the service reads: the telemetry
    /// endpoint (the receiver on 127.0.0.1), the test catalog as the only catalog, and a weekly schedule for today,
    /// <see cref="ScheduleLead"/> after now, that only scans.
    /// </summary>
    public sealed class UpdateServiceFixture : IDisposable
    {
        public const int TcpBasePort = 47800;

        public static readonly TimeSpan ScheduleLead = TimeSpan.FromMinutes(1);

        private readonly Process _Service;

        private readonly string _Root = Path.Combine(Path.GetTempPath(), "telemetry-service-" + Guid.NewGuid().ToString("N"));

        public UpdateServiceFixture()
        {
            Receiver = new TelemetryReceiver();
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string install = Path.Combine(_Root, "install");
            string data = Path.Combine(_Root, "data");
            LockFile = Path.Combine(_Root, "ServiceShell.lock");
            CopyFolder(Path.Combine(bin, "ServiceShell"), install);

            string catalog = Path.Combine(_Root, "catalog", "Catalog.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(catalog));
            File.Copy(Path.Combine(bin, "TestData", "Catalog.xml"), catalog);

            string machine = Path.Combine(_Root, "machine.xml");
            File.Copy(Path.Combine(bin, "machine.xml"), machine);

            string registry = Path.Combine(_Root, "registry");
            Directory.CreateDirectory(registry);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            Environment.SetEnvironmentVariable(FilePathUtility.DATA_PATH_VARIABLE, data);
            Environment.SetEnvironmentVariable(MachineFile.PathVariable, machine);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + CommonCfg.REGISTRY_STORAGE_CFG_LOCATION.Substring(5), "TcpBasePort", TcpBasePort);
            ConfigureConfiguration.Default();
            ConfigManager.Configure(typeof(Settings), new WriteThroughCacheProvider(SettingsStorage.SettingsRegistryStorage), true);

            ServiceCfg.Eventing.WebSvcEndPoint = Receiver.Url;
            Settings.General.CustomCatalogPaths = new[] { catalog };
            Settings.General.EnableDefaultTorritixCatalog = false;
            ScheduledTime = DateTime.Now + ScheduleLead;
            Settings.Schedule.ScheduleMode = ScheduleModeOption.Weekly;
            Settings.Schedule.DayOfWeek = ScheduledTime.DayOfWeek;
            Settings.Schedule.Time = ScheduledTime;
            Settings.Schedule.AutomationMode = AutomationModes.ScanAndNotify;

            // Mono writes its registry files lazily; the service reads them when it starts.
            Flush(Registry.LocalMachine);

            var start = new ProcessStartInfo("mono-service", $"--debug -l:\"{LockFile}\" -d:\"{install}\" \"{Path.Combine(install, "ServiceShell.exe")}\"")
            {
                UseShellExecute = false,
                WorkingDirectory = install,
            };
            start.EnvironmentVariables[FilePathUtility.DATA_PATH_VARIABLE] = data;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            start.EnvironmentVariables[MachineFile.PathVariable] = machine;
            start.EnvironmentVariables["PATH"] = Path.Combine(install, "Service") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            // --debug keeps mono-service in the foreground: a daemonized (forked) Mono does not see its child processes exit.
            _Service = Process.Start(start);

            LogFile = Path.Combine(data, "Torritix", "UpdateService", "Log", "ServiceShell.log");
            if (!WaitFor(() => ReadLog().Contains("ServiceShell started"), TimeSpan.FromSeconds(60)))
            {
                throw new InvalidOperationException("The service did not start:\n" + ReadLog());
            }
        }

        public TelemetryReceiver Receiver { get; }

        public DateTime ScheduledTime { get; }

        public string LockFile { get; }

        public string LogFile { get; }

        public static bool WaitFor(Func<bool> condition, TimeSpan timeout)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (!condition())
            {
                if (waited.Elapsed > timeout)
                {
                    return false;
                }

                Thread.Sleep(500);
            }

            return true;
        }

        public string ReadLog()
        {
            try
            {
                using (var stream = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }

        public void Dispose()
        {
            if (File.Exists(LockFile))
            {
                int pid = int.Parse(File.ReadAllText(LockFile).Trim());
                using (Process kill = Process.Start(new ProcessStartInfo("kill", pid.ToString()) { UseShellExecute = false }))
                {
                    kill.WaitForExit();
                }

                _Service.WaitForExit(30000);
            }

            Receiver.Dispose();
            try
            {
                Directory.Delete(_Root, true);
            }
            catch (IOException)
            {
            }
        }

        private static void Flush(RegistryKey key)
        {
            key.Flush();
            foreach (string name in key.GetSubKeyNames())
            {
                using (RegistryKey subKey = key.OpenSubKey(name))
                {
                    Flush(subKey);
                }
            }
        }

        private static void CopyFolder(string source, string target)
        {
            foreach (string directory in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(directory.Replace(source, target));
            }

            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                File.Copy(file, file.Replace(source, target), true);
            }
        }
    }

    [CollectionDefinition(Name)]
    public sealed class UpdateServiceCollection : ICollectionFixture<UpdateServiceFixture>
    {
        public const string Name = "Update service with telemetry and schedule";
    }
}
