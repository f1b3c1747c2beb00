using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.ServiceShell.Tests
{
    /// <summary>
    /// Installs the built service shell with the signed test module (and an unsigned and a tampered copy of it) in a
    /// temporary folder, starts it under mono-service with a temporary data folder, and stops it at the end.
    /// </summary>
    public sealed class ServiceShellFixture : IDisposable
    {
        public const string ModuleName = "ShellTest.Principal";

        public const int TcpBasePort = 47300;

        public ServiceShellFixture()
        {
            this.RootPath = Path.Combine(Path.GetTempPath(), "shell-test-" + Guid.NewGuid().ToString("N"));
            this.InstallPath = Path.Combine(this.RootPath, "install");
            this.DataPath = Path.Combine(this.RootPath, "data");
            this.LockFile = Path.Combine(this.RootPath, "ServiceShell.lock");

            string built = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceShell");
            CopyFolder(built, this.InstallPath);

            // Only the test module: the real principals have their own tests.
            string serviceFolder = Path.Combine(this.InstallPath, "Service");
            if (Directory.Exists(serviceFolder))
            {
                Directory.Delete(serviceFolder, true);
            }

            Directory.CreateDirectory(serviceFolder);
            this.SignedModule = Path.Combine(serviceFolder, ModuleName + ".dll");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ModuleName + ".dll"), this.SignedModule, true);

            this.UnsignedModule = Path.Combine(serviceFolder, "Unsigned.Principal.dll");
            Run("osslsigncode", $"remove-signature -in \"{this.SignedModule}\" -out \"{this.UnsignedModule}\"");

            // Kept out of Service: registered only on request.
            this.SignedCopy = Path.Combine(this.RootPath, "Copy.Principal.dll");
            File.Copy(this.SignedModule, this.SignedCopy);
            this.TamperedModule = Path.Combine(this.RootPath, "Tampered.Principal.dll");
            byte[] bytes = File.ReadAllBytes(this.SignedModule);
            bytes[bytes.Length / 3] ^= 0xFF;
            File.WriteAllBytes(this.TamperedModule, bytes);

            // A registry of its own (Mono keeps HKLM under MONO_REGISTRY_PATH) with a TCP base port of its own, so that
            // this service stays apart from other services running at the same time. The clients of this process find
            // the service's data (state map) and settings like the service does.
            string registry = Path.Combine(this.RootPath, "registry");
            Directory.CreateDirectory(registry);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(CommonCfg.REGISTRY_STORAGE_CFG_LOCATION.Substring(5)))
            {
                key.SetValue("TcpBasePort", TcpBasePort);
                key.Flush();   // Mono writes its registry files lazily; the service reads them at once.
            }

            Environment.SetEnvironmentVariable(FilePathUtility.DATA_PATH_VARIABLE, this.DataPath);
            ConfigureConfiguration.Default();

            ProcessStartInfo start = new ProcessStartInfo("mono-service",
                $"--debug -l:\"{this.LockFile}\" -d:\"{this.InstallPath}\" \"{Path.Combine(this.InstallPath, "ServiceShell.exe")}\"")
            {
                UseShellExecute = false,
                WorkingDirectory = this.InstallPath,
            };
            start.EnvironmentVariables[FilePathUtility.DATA_PATH_VARIABLE] = this.DataPath;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            // --debug keeps mono-service in the foreground: a daemonized (forked) Mono does not see its child processes exit.
            this._Service = Process.Start(start);

            if (!this.WaitForLog("ServiceShell started", TimeSpan.FromSeconds(60)))
            {
                throw new InvalidOperationException("The service did not start:\n" + this.ReadLog());
            }
        }

        private Process _Service;

        public string RootPath { get; }

        public string InstallPath { get; }

        public string DataPath { get; }

        public string LockFile { get; }

        public string SignedModule { get; }

        public string UnsignedModule { get; }

        public string SignedCopy { get; }

        public string TamperedModule { get; }

        public string LogFile => Path.Combine(this.DataPath, "Torritix", "UpdateService", "Log", "ServiceShell.log");

        public string ReadLog()
        {
            try
            {
                using (FileStream stream = new FileStream(this.LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }

        public bool WaitForLog(string text, TimeSpan timeout)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!this.ReadLog().Contains(text))
            {
                if (stopwatch.Elapsed > timeout)
                {
                    return false;
                }

                Thread.Sleep(200);
            }

            return true;
        }

        /// <summary>Ends the service as its README says (SIGTERM to the pid in the lock file) and waits for its exit.</summary>
        public bool Stop()
        {
            if (!File.Exists(this.LockFile))
            {
                return false;
            }

            int pid = int.Parse(File.ReadAllText(this.LockFile).Trim());
            Run("kill", pid.ToString());
            if (this._Service != null)
            {
                return this._Service.WaitForExit(30000);
            }

            // The service is not a child of this process: poll until its process is gone.
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (stopwatch.Elapsed < TimeSpan.FromSeconds(30))
            {
                try
                {
                    Process.GetProcessById(pid).Dispose();
                }
                catch (ArgumentException)
                {
                    return true;
                }

                Thread.Sleep(200);
            }

            return false;
        }

        public void Dispose()
        {
            bool stopped = this.Stop() && this.WaitForLog("ServiceShell stopped", TimeSpan.FromSeconds(10));
            string log = this.ReadLog();
            try
            {
                Directory.Delete(this.RootPath, true);
            }
            catch (IOException)
            {
            }

            if (!stopped)
            {
                throw new InvalidOperationException("The service did not stop cleanly:\n" + log);
            }
        }

        private static void Run(string fileName, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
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
}
