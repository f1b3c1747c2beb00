using System;
using System.IO;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.Tests;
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

        private readonly ServiceHost _Host;

        private readonly string _Root = Path.Combine(Path.GetTempPath(), "telemetry-service-" + Guid.NewGuid().ToString("N"));

        public UpdateServiceFixture()
        {
            Receiver = new HttpHost(path => new byte[0]);
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string machine = Path.Combine(_Root, "machine.xml");
            _Host = new ServiceHost(_Root, machine);

            string catalog = Path.Combine(_Root, "catalog", "Catalog.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(catalog));
            File.Copy(Path.Combine(bin, "TestData", "Catalog.xml"), catalog);

            File.Copy(Path.Combine(bin, "machine.xml"), machine);

            _Host.ShareEnvironment(TcpBasePort);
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

            // The service reads these settings when it starts (the host writes out the registry before).
            _Host.Start();
        }

        /// <summary>Gets the telemetry endpoint, which records the events posted to it.</summary>
        internal HttpHost Receiver { get; }

        public DateTime ScheduledTime { get; }

        public static bool WaitFor(Func<bool> condition, TimeSpan timeout) => ServiceHost.WaitFor(condition, timeout);

        public string ReadLog() => _Host.ReadLog();

        public void Dispose()
        {
            _Host.Dispose();
            Receiver.Dispose();
        }
    }

    [CollectionDefinition(Name)]
    public sealed class UpdateServiceCollection : ICollectionFixture<UpdateServiceFixture>
    {
        public const string Name = "Update service with telemetry and schedule";
    }
}
