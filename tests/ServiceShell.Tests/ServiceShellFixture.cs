using System;
using System.IO;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Tests;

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

        private readonly ServiceHost _Host;

        public ServiceShellFixture()
        {
            this._Host = new ServiceHost(Path.Combine(Path.GetTempPath(), "shell-test-" + Guid.NewGuid().ToString("N")));

            // Only the test module: the real principals have their own tests.
            string serviceFolder = this._Host.ServiceFolder;
            if (Directory.Exists(serviceFolder))
            {
                Directory.Delete(serviceFolder, true);
            }

            Directory.CreateDirectory(serviceFolder);
            this.SignedModule = Path.Combine(serviceFolder, ModuleName + ".dll");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ModuleName + ".dll"), this.SignedModule, true);

            this.UnsignedModule = Path.Combine(serviceFolder, "Unsigned.Principal.dll");
            ServiceHost.Run("osslsigncode", $"remove-signature -in \"{this.SignedModule}\" -out \"{this.UnsignedModule}\"");

            // Kept out of Service: registered only on request.
            this.SignedCopy = Path.Combine(this.RootPath, "Copy.Principal.dll");
            File.Copy(this.SignedModule, this.SignedCopy);
            this.TamperedModule = Path.Combine(this.RootPath, "Tampered.Principal.dll");
            byte[] bytes = File.ReadAllBytes(this.SignedModule);
            bytes[bytes.Length / 3] ^= 0xFF;
            File.WriteAllBytes(this.TamperedModule, bytes);

            // A registry of its own with a TCP base port of its own, so that this service stays apart from other services
            // running at the same time. The clients of this process find the service's data (state map) and settings
            // like the service does.
            this._Host.ShareEnvironment(TcpBasePort);
            ConfigureConfiguration.Default();
            this._Host.Start();
        }

        public string RootPath => this._Host.RootPath;

        public string SignedModule { get; }

        public string UnsignedModule { get; }

        public string SignedCopy { get; }

        public string TamperedModule { get; }

        public string ReadLog() => this._Host.ReadLog();

        public bool WaitForLog(string text, TimeSpan timeout) => this._Host.WaitForLog(text, timeout);

        public void Dispose()
        {
            bool stopped = this._Host.Stop() && this.WaitForLog("ServiceShell stopped", TimeSpan.FromSeconds(10));
            string log = this.ReadLog();
            this._Host.Dispose();
            if (!stopped)
            {
                throw new InvalidOperationException("The service did not stop cleanly:\n" + log);
            }
        }
    }
}
