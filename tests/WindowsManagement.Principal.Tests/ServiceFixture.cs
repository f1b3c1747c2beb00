using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.WindowsManagement.Tests
{
    /// <summary>
    /// Installs the built service shell with this module only in a temporary folder and starts it under mono-service
    /// (as the shell's README says) on a temporary copy of the stand-in machine; stops it at the end.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        private readonly string _Root = Path.Combine(Path.GetTempPath(), "wmi-service-" + Guid.NewGuid().ToString("N"));

        public ServiceFixture()
        {
            Machine = new StandInMachine();
            string install = Path.Combine(_Root, "install");
            string data = Path.Combine(_Root, "data");
            LockFile = Path.Combine(_Root, "ServiceShell.lock");
            string built = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceShell");
            foreach (string file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
            {
                string target = file.Replace(built, install);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            foreach (string module in Directory.GetFiles(Path.Combine(install, "Service"), "*.dll"))
            {
                if (Path.GetFileName(module) != "WindowsManagement.Principal.dll")
                {
                    File.Delete(module);
                }
            }

            // A registry of its own (Mono keeps HKLM under MONO_REGISTRY_PATH) with a TCP base port of its own, so that
            // this service and its clients stay apart from other services that tests start at the same time.
            string registry = Path.Combine(_Root, "registry");
            Directory.CreateDirectory(registry);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + CommonCfg.REGISTRY_STORAGE_CFG_LOCATION.Substring(5), "TcpBasePort", TcpBasePort);

            Environment.SetEnvironmentVariable(FilePathUtility.DATA_PATH_VARIABLE, data);
            ConfigureConfiguration.Default();
            var start = new ProcessStartInfo("mono-service", $"--debug -l:\"{LockFile}\" -d:\"{install}\" \"{Path.Combine(install, "ServiceShell.exe")}\"")
            {
                UseShellExecute = false,
                WorkingDirectory = install,
            };
            start.EnvironmentVariables[FilePathUtility.DATA_PATH_VARIABLE] = data;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            start.EnvironmentVariables[Stubs.Machine.MachineFile.PathVariable] = Machine.FilePath;
            // --debug keeps mono-service in the foreground: a daemonized (forked) Mono does not see its child processes exit.
            _Service = Process.Start(start);
            if ((int)CommonCfg.TcpBasePort != TcpBasePort)
            {
                throw new InvalidOperationException("TcpBasePort not taken from the registry: " + (int)CommonCfg.TcpBasePort);
            }

            LogFile = Path.Combine(data, "Torritix", "UpdateService", "Log", "ServiceShell.log");
            Stopwatch waited = Stopwatch.StartNew();
            while (!ReadLog().Contains("ServiceShell started"))
            {
                if (waited.Elapsed > TimeSpan.FromSeconds(60))
                {
                    throw new InvalidOperationException("The service did not start:\n" + ReadLog());
                }
                Thread.Sleep(200);
            }
        }

        private readonly Process _Service;

        public const int TcpBasePort = 47500;

        public StandInMachine Machine { get; }

        public string LockFile { get; }

        public string LogFile { get; }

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
                Stopwatch waited = Stopwatch.StartNew();
                while (waited.Elapsed < TimeSpan.FromSeconds(30))
                {
                    try
                    {
                        Process.GetProcessById(pid).Dispose();
                        Thread.Sleep(200);
                    }
                    catch (ArgumentException)
                    {
                        break;
                    }
                }
            }
            Machine.Dispose();
            try
            {
                Directory.Delete(_Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
