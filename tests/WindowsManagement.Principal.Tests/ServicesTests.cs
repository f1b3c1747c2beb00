using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Torritix.Obviria.FrameworkCore.WMI;
using Xunit;

namespace Torritix.Obviria.WindowsManagement.Tests
{
    /// <summary>
    /// The WindowsManagement.Principal services and the WMI wrappers over the stand-in machine.
    /// </summary>
    [Collection("StandInMachine")]
    public sealed class ServicesTests : IDisposable
    {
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
            Win32_VolumeModel[] volumes = Service<IWin32_Volume>("Win32_Volume").Get();
            Win32_EncryptableVolumeModel encrypted = Service<IWin32_EncryptableVolume>("Win32_EncryptableVolume").Get().Single();
            Win32_TpmModel tpm = Service<IWin32_Tpm>("Win32_Tpm").Get();
            Win32_BIOSModel bios = Service<IWin32_BIOS>("Win32_BIOS").Get(new[] { "SMBIOSBIOSVersion", "ReleaseDate" });
            SystemRestoreModel point = Service<ISystemRestore>("SystemRestore").Get().Single();

            Assert.Equal(new[] { "C:", null }, volumes.Select(volume => volume.DriveLetter));
            Assert.Equal(DriveTypeValues.Local_Disk, volumes[0].DriveType);
            Assert.Equal(511101431808UL, volumes[0].Capacity);
            Assert.True(volumes[0].BootVolume);
            Assert.True(volumes[1].IsInstallDateNull);
            Assert.Equal(new[] { "C:", "1", "0" }, new[] { encrypted.DriveLetter, encrypted.ProtectionStatus.ToString(), ((int)encrypted.VolumeType).ToString() });
            Assert.Equal(new object[] { true, 1398033696u, "2.0, 0, 1.59" }, new object[] { tpm.IsOwned_InitialValue, tpm.ManufacturerId, tpm.SpecVersion });
            Assert.Equal("1.12.0", bios.SMBIOSBIOSVersion);
            Assert.Equal(new DateTime(2026, 5, 20, 0, 0, 0, DateTimeKind.Utc), bios.ReleaseDate.ToUniversalTime());
            Assert.Null(bios.Manufacturer);
            Assert.Equal("20261120100000.000000+000", point.CreationTime);
        }

        [Fact]
        public void Models_TravelUnderTheContractNames()
        {
            Win32_VolumeModel[] sent = Service<IWin32_Volume>("Win32_Volume").Get();
            var serializer = new DataContractSerializer(typeof(Win32_VolumeModel[]));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, sent);
            stream.Position = 0;

            var received = (Win32_VolumeModel[])serializer.ReadObject(stream);

            Assert.Equal(typeof(Win32_VolumeModel), received[0].GetType());
            Assert.Equal(sent.Select(volume => volume.DeviceID), received.Select(volume => volume.DeviceID));
            Assert.Equal(AvailabilityValues.NULL_ENUM_VALUE, received[0].Availability);
        }

        [Fact]
        public void BitLockerMethods_OnALockedVolume_ReturnVolumeLocked()
        {
            XDocument machine = XDocument.Load(_Machine.FilePath);
            machine.Descendants("BitLocker").Single().SetAttributeValue("LockStatus", 1);
            machine.Save(_Machine.FilePath);
            EncryptableVolume volume = EncryptableVolume.GetInstances().Single();

            uint status = volume.GetProtectionStatus(out uint protection);
            uint suspend = volume.DisableKeyProtectors(1);

            Assert.Equal(new[] { EncryptableVolume.BitLockerMethodStatus.VolumeLocked, EncryptableVolume.BitLockerMethodStatus.VolumeLocked, 0u }, new[] { status, suspend, protection });
            Assert.Equal("1", (string)_Machine.Read().Root.Descendants("BitLocker").Single().Attribute("ProtectionStatus"));
        }

        [Fact]
        public void CreateRestorePoint_AddsTheNextRestorePoint()
        {
            bool begun = FrameworkCore.WMI.SystemRestore.CreateRestorePoint("Torritix driver update",
                FrameworkCore.WMI.SystemRestore.SystemRestoreEventType.BEGIN_SYSTEM_CHANGE,
                FrameworkCore.WMI.SystemRestore.SystemRestorePointType.DEVICE_DRIVER_INSTALL);
            bool ended = FrameworkCore.WMI.SystemRestore.CreateRestorePoint("Torritix driver update",
                FrameworkCore.WMI.SystemRestore.SystemRestoreEventType.END_SYSTEM_CHANGE,
                FrameworkCore.WMI.SystemRestore.SystemRestorePointType.DEVICE_DRIVER_INSTALL);

            SystemRestoreModel[] points = Service<ISystemRestore>("SystemRestore").Get();
            Assert.True(begun && ended);
            Assert.Equal(new uint[] { 1, 2 }, points.Select(point => point.SequenceNumber));
            Assert.Equal(new object[] { "Torritix driver update", 10u }, new object[] { points[1].Description, points[1].RestorePointType });
        }
    }
}
