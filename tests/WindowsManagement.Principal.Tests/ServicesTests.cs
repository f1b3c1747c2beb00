using System;
using System.Linq;
using Xunit;

namespace Torritix.Obviria.WindowsManagement.Tests
{
    /// <summary>
    /// The WMI read services of WindowsManagement.Principal over the stand-in machine (the ones that the service tests do
    /// not reach through App.Core).
    /// </summary>
    [Collection("StandInMachine")]
    public sealed class ServicesTests : IDisposable
    {
        /// <summary>
        /// xUnit creates the class once per test, so each test gets a fresh copy of the machine.
        /// </summary>
        private readonly StandInMachine _Machine = new StandInMachine();

        public void Dispose() => _Machine.Dispose();

        /// <summary>
        /// Creates one of the module's (internal) service classes, as the module host does.
        /// </summary>
        private static T Service<T>(string className) =>
            (T)Activator.CreateInstance(System.Reflection.Assembly.Load("WindowsManagement.Principal").GetType("Torritix.Obviria.WindowsManagement." + className, true), true);

        [Fact]
        public void Services_ReturnTheStandInMachine()
        {
            Win32_TpmModel tpm = Service<IWin32_Tpm>("Win32_Tpm").Get();
            // Only these two properties are asked for, so Manufacturer stays null.
            Win32_BIOSModel bios = Service<IWin32_BIOS>("Win32_BIOS").Get(new[] { "SMBIOSBIOSVersion", "ReleaseDate" });
            SystemRestoreModel point = Service<ISystemRestore>("SystemRestore").Get().Single();

            Assert.Equal(new object[] { true, 1398033696u, "2.0, 0, 1.59" }, new object[] { tpm.IsOwned_InitialValue, tpm.ManufacturerId, tpm.SpecVersion });
            Assert.Equal("1.12.0", bios.SMBIOSBIOSVersion);
            // Compared in UTC, so that the result does not depend on the time zone of the machine
            // running the test.
            Assert.Equal(new DateTime(2026, 5, 20, 0, 0, 0, DateTimeKind.Utc), bios.ReleaseDate.ToUniversalTime());
            Assert.Null(bios.Manufacturer);
            Assert.Equal("20261120100000.000000+000", point.CreationTime);
        }
    }
}
