using System;
using System.IO;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Tests;

namespace Torritix.Obviria.WindowsManagement.Tests
{
    /// <summary>
    /// Installs the built service shell with this module only in a temporary folder and starts it under mono-service
    /// (as the shell's README says) on a temporary copy of the stand-in machine; stops it at the end.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        private readonly ServiceHost _Host;

        public ServiceFixture()
        {
            Machine = new StandInMachine();
            _Host = new ServiceHost(Path.Combine(Path.GetTempPath(), "wmi-service-" + Guid.NewGuid().ToString("N")), Machine.FilePath);
            // Deletes every other module, so that the shell hosts only this one.
            foreach (string module in Directory.GetFiles(_Host.ServiceFolder, "*.dll"))
            {
                if (Path.GetFileName(module) != "WindowsManagement.Principal.dll")
                {
                    File.Delete(module);
                }
            }

            // A registry of its own with a TCP base port of its own, so that this service and its clients stay apart from
            // other services that tests start at the same time.
            _Host.ShareEnvironment(TcpBasePort);
            // Read after ShareEnvironment, from the same registry; the check stops the run when
            // the port did not come through, since the clients would then use a different port
            // from the service.
            ConfigureConfiguration.Default();
            if ((int)CommonCfg.TcpBasePort != TcpBasePort)
            {
                throw new InvalidOperationException("TcpBasePort not taken from the registry: " + (int)CommonCfg.TcpBasePort);
            }

            // Started last, once the environment and the module folder are ready.
            _Host.Start();
        }

        public const int TcpBasePort = 47500;

        public StandInMachine Machine { get; }

        public string ReadLog() => _Host.ReadLog();

        public void Dispose()
        {
            // The service is stopped before its machine file is removed.
            _Host.Dispose();
            Machine.Dispose();
        }
    }
}
