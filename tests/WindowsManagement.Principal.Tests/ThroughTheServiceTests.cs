/*
 * Drives App.Core's WindowsManagement accessor and the service factory pool against the module
 * running in the service, then checks the effects on the machine file and the service log. The
 * class shares the StandInMachine collection, so xUnit runs it apart from ServicesTests, which
 * also sets the machine path variable. Tests that edit the machine file restore its text in
 * finally.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using AppCore = Torritix.App.Core.ServiceAccessor;
using Torritix.Obviria.FrameworkCore.WMI;
using Torritix.Obviria.ServiceShell.Core;
using Xunit;

namespace Torritix.Obviria.WindowsManagement.Tests
{
    /// <summary>
    /// App.Core's WindowsManagement accessor against WindowsManagement.Principal running in ServiceShell under
    /// mono-service, on the stand-in machine.
    /// </summary>
    [Collection("StandInMachine")]
    public sealed class ThroughTheServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture _Service;

        public ThroughTheServiceTests(ServiceFixture service)
        {
            _Service = service;
        }

        /// <summary>
        /// The attribute is parsed and converted to local time, which matches what LastRebootTime
        /// is compared with.
        /// </summary>
        private DateTime LastBootUpTime() =>
            DateTime.Parse((string)_Service.Machine.Read().Root.Element("OperatingSystem").Attribute("LastBootUpTime")).ToLocalTime();

        [Fact]
        public void AppCore_ReadsTheMachine_SuspendsBitLocker_AndReboots()
        {
            DateTime bootTime = LastBootUpTime();
            Assert.Equal(bootTime, AppCore.WindowsManagement.LastRebootTime());
            // The machine has two volumes, one of which has no drive letter.
            Assert.Equal(new[] { "C:", null }, AppCore.WindowsManagement.GetVolumes().Select(volume => volume.DriveLetter));
            Assert.Equal(1u, AppCore.WindowsManagement.GetEncryptableVolumes().Single().ProtectionStatus);

            // The update service's way: suspend through the wrapper until the next reboot.
            EncryptableVolume.GetInstances().Single().DisableKeyProtectors((uint)KeyProtectors.RebootCount);
            Assert.Equal(0u, AppCore.WindowsManagement.GetEncryptableVolumes().Single().ProtectionStatus);

            // The reboot increments the reboot count, adds a log entry, moves the boot time
            // forward and turns protection back on, as the assertions below check in that order.
            Assert.True(AppCore.WindowsManagement.DoSystemRestart());

            XElement machine = _Service.Machine.Read().Root;
            Assert.Equal("1", (string)machine.Element("Reboots").Attribute("Count"));
            Assert.Contains(machine.Element("Log").Elements(), entry => entry.Value.StartsWith("WMI Win32_OperatingSystem.Reboot"));
            Assert.True(LastBootUpTime() > bootTime);
            Assert.Equal(LastBootUpTime(), AppCore.WindowsManagement.LastRebootTime());
            Assert.Equal(1u, AppCore.WindowsManagement.GetEncryptableVolumes().Single().ProtectionStatus);
        }

        [Theory]
        [InlineData(null, "Torritix")]
        [InlineData("Acme Computers", "Acme Computers")]
        public void GetManufacturer_MapsTheMachineToItsBrand(string otherMaker, string expected)
        {
            // The original text is kept so the finally block can restore the machine for the other
            // tests.
            string original = System.IO.File.ReadAllText(_Service.Machine.FilePath);
            string manufacturer;
            try
            {
                if (otherMaker != null)
                {
                    // Another maker's machine: its own manufacturer and no Torritix OEM strings (the GUI's unsupported system).
                    XDocument machine = XDocument.Parse(original);
                    machine.Root.Element("ComputerSystem").SetAttributeValue("Manufacturer", otherMaker);
                    // With the OEM strings removed, only the manufacturer attribute is left for
                    // the brand.
                    machine.Root.Element("ComputerSystem").Elements("OEMStringArray").Remove();
                    machine.Save(_Service.Machine.FilePath);
                }

                // Create hands out the service through an out parameter; disposing the returned
                // object ends its use.
                using (ServiceFactoryPool.Get("WindowsManagement.Principal").Create<IComputerSystem>(out var computerSystem))
                {
                    manufacturer = computerSystem.GetManufacturer();
                }
            }
            finally
            {
                System.IO.File.WriteAllText(_Service.Machine.FilePath, original);
            }

            Assert.Equal(expected, manufacturer);
        }

        [Fact]
        public void InitSecurity_RegistersTheClientProcessWithTheModule()
        {
            using (ServiceFactoryPool.Get("WindowsManagement.Principal").Create<IWin32_OperatingSystem>(out var operatingSystem))
            {
                // The client's process name and ID are passed, and the module writes a log line
                // for them, which is checked below.
                operatingSystem.InitSecurity("raltario-cli.exe", 4711);
            }

            Assert.Contains("Validated channel initialized for 'raltario-cli.exe'", _Service.ReadLog());
        }
    }
}
