using System;
using System.IO;
using Torritix.Stubs.Machine;

namespace Torritix.Obviria.WindowsManagement.Tests
{
    /// <summary>
    /// A copy of the stand-in machine in a temporary folder, named by TORRITIX_MACHINE while a test runs.
    /// </summary>
    public sealed class StandInMachine : IDisposable
    {
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "machine-" + Guid.NewGuid().ToString("N"));

        public StandInMachine()
        {
            Directory.CreateDirectory(_Folder);
            FilePath = Path.Combine(_Folder, "machine.xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "machine.xml"), FilePath);
            // The variable applies to the whole process, so two instances alive at the same time
            // would overwrite each other's value.
            Environment.SetEnvironmentVariable(MachineFile.PathVariable, FilePath);
        }

        public string FilePath { get; }

        public MachineFile Read() => MachineFile.Load(FilePath);

        public void Dispose()
        {
            // The variable is cleared before the folder is deleted.
            Environment.SetEnvironmentVariable(MachineFile.PathVariable, null);
            Directory.Delete(_Folder, true);
        }
    }
}
