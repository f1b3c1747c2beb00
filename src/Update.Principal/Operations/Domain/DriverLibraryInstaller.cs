using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.Update.XmlModels.ADR;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Installs the drivers of an extracted driver library with the Windows Driver Package Installer (DPInst, beside
    /// the module): each driver folder of the library's manifest in turn, then, in the refresh pass, again so that
    /// the drivers that depend on others find them installed.
    /// </summary>
    internal sealed class DriverLibraryInstaller
    {
        /// <summary>The file name of the driver package installer.</summary>
        public const string DPINST_FILE_NAME = "DPInst.exe";

        /// <summary>DPInst's arguments: silent, no EULA, no wizard, the driver folder.</summary>
        public const string DPINST_ARGUMENTS = "/S /SE /SW /PATH \"{0}\"";

        private readonly string _LibraryFolder;

        private readonly Inventory _Inventory;

        private DriverLibraryManifest _Manifest;

        /// <summary>
        /// Initializes a new instance of the <see cref="DriverLibraryInstaller"/> class.
        /// </summary>
        /// <param name="libraryFolder">The extracted driver library.</param>
        /// <param name="inventory">The system inventory.</param>
        public DriverLibraryInstaller(string libraryFolder, Inventory inventory)
        {
            this._LibraryFolder = libraryFolder;
            this._Inventory = inventory;
        }

        /// <summary>Gets the time of the installation.</summary>
        public DateTime TimeStamp { get; private set; } = DateTime.Now;

        /// <summary>Gets the result of each driver.</summary>
        public List<DriverInstallResult> InstallResults { get; } = new List<DriverInstallResult>();

        /// <summary>Gets a value indicating whether a driver needs a reboot.</summary>
        public bool IsRebootRequired { get; private set; }

        /// <summary>Gets the path of the driver package installer.</summary>
        public static string DPInstPath => Path.Combine(Path.GetDirectoryName(typeof(DriverLibraryInstaller).Assembly.Location), DPINST_FILE_NAME);

        /// <summary>
        /// Checks that the library is made for this system and holds each driver folder of its manifest.
        /// </summary>
        /// <param name="errors">What is wrong.</param>
        /// <returns>True when the library can be installed.</returns>
        public bool Validate(out List<string> errors)
        {
            errors = new List<string>();
            string manifestPath = Path.Combine(this._LibraryFolder, DriverLibraryManifest.FileName);
            if (!File.Exists(manifestPath))
            {
                errors.Add($"The driver library has no {DriverLibraryManifest.FileName}");
                return false;
            }

            try
            {
                this._Manifest = XmlSerialized.LoadFromFile<DriverLibraryManifest>(manifestPath);
            }
            catch (InvalidOperationException ex)
            {
                errors.Add($"{DriverLibraryManifest.FileName} cannot be read: {ex.Message}");
                return false;
            }

            string systemId = this._Inventory?.System?.SystemId;
            if (!string.Equals(this._Manifest.SystemId, systemId, StringComparison.OrdinalIgnoreCase))
            {
                errors.Add($"The driver library is made for system {this._Manifest.SystemId}, this system is {systemId}");
            }

            if (this._Manifest.Drivers.Count == 0)
            {
                errors.Add("The driver library holds no drivers");
            }

            foreach (DriverLibraryDriver driver in this._Manifest.Drivers.Where(item => !Directory.Exists(this.GetDriverFolder(item))))
            {
                errors.Add($"The folder of driver {driver.ReleaseID} ({driver.Path}) is missing");
            }

            if (!File.Exists(DPInstPath))
            {
                errors.Add($"The driver package installer {DPInstPath} is missing");
            }

            _Logger.Info($"Driver library [{this._LibraryFolder}] for system [{this._Manifest.SystemId}]: {(errors.Count == 0 ? "valid" : string.Join("; ", errors))}");
            return errors.Count == 0;
        }

        /// <summary>Installs each driver of the library.</summary>
        /// <param name="progress">Called after each driver with its result.</param>
        /// <param name="refreshPass">True for the second pass, which installs what the first one left; its results are not recorded.</param>
        public void InstallAll(Action<DriverInstallProgress> progress, bool refreshPass)
        {
            if (!refreshPass)
            {
                this.TimeStamp = DateTime.Now;
                this.InstallResults.Clear();
            }

            List<DriverLibraryDriver> drivers = this._Manifest?.Drivers ?? new List<DriverLibraryDriver>();
            for (int index = 0; index < drivers.Count; index++)
            {
                DriverLibraryDriver driver = drivers[index];
                string log;
                DriverPackageInstallResult result = this.RunDPInst(this.GetDriverFolder(driver), out log);

                this.IsRebootRequired |= result.IsRebootRequired;
                if (!refreshPass)
                {
                    this.InstallResults.Add(new DriverInstallResult(driver.DeviceDescription, result.IsCompleted, result.InstalledCount > 0, result.IsRebootRequired));
                }
                else if (result.InstalledCount > 0)
                {
                    // The refresh pass installed what the first pass could not: record it as installed.
                    int recorded = this.InstallResults.FindIndex(item => item.DeviceDescription == driver.DeviceDescription);
                    DriverInstallResult refreshed = new DriverInstallResult(driver.DeviceDescription, result.IsCompleted, true, result.IsRebootRequired);
                    if (recorded >= 0)
                    {
                        this.InstallResults[recorded] = refreshed;
                    }
                }

                progress?.Invoke(new DriverInstallProgress(index, drivers.Count, driver, result, log));
            }
        }

        private string GetDriverFolder(DriverLibraryDriver driver)
        {
            return Path.Combine(this._LibraryFolder, (driver.Path ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar));
        }

        private DriverPackageInstallResult RunDPInst(string driverFolder, out string log)
        {
            var startInfo = new ProcessStartInfo(DPInstPath, string.Format(DPINST_ARGUMENTS, driverFolder))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = this._LibraryFolder,
            };

            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    log = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    var result = new DriverPackageInstallResult(process.ExitCode);
                    _Logger.Info($"DPInst for [{driverFolder}] returned 0x{process.ExitCode:X8}: {result.InstalledCount} installed, {result.FailedCount} failed, reboot {result.IsRebootRequired}");
                    return result;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"Unable to run DPInst for [{driverFolder}]", ex);
                log = ex.Message;
                return new DriverPackageInstallResult(unchecked((int)0x80010000));
            }
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DriverLibraryInstaller));
    }

    /// <summary>
    /// DPInst's result for one driver folder, from its result code 0xWWXXYYZZ (flags, failed, copied, installed).
    /// </summary>
    internal sealed class DriverPackageInstallResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DriverPackageInstallResult"/> class.
        /// </summary>
        /// <param name="resultCode">DPInst's result code.</param>
        public DriverPackageInstallResult(int resultCode)
        {
            var flags = (Operations.FailedOrRestart)(byte)((uint)resultCode >> 24);
            this.FailedCount = (resultCode >> 16) & 0xFF;
            this.InstalledCount = resultCode & 0xFF;
            this.IsRebootRequired = flags == Operations.FailedOrRestart.SystemRestartRequired1 || flags == Operations.FailedOrRestart.SystemRestartRequired2;
            this.IsCompleted = flags != Operations.FailedOrRestart.DriverPkgFailedToInstall && flags != Operations.FailedOrRestart.SystemRestartRequired2 && this.FailedCount == 0;
        }

        /// <summary>Gets the number of driver packages installed on a device.</summary>
        public int InstalledCount { get; }

        /// <summary>Gets the number of driver packages that failed.</summary>
        public int FailedCount { get; }

        /// <summary>Gets a value indicating whether a reboot is needed.</summary>
        public bool IsRebootRequired { get; }

        /// <summary>Gets a value indicating whether every driver package of the folder installed.</summary>
        public bool IsCompleted { get; }
    }

    /// <summary>
    /// The progress of a driver library installation: the driver just handled and its result.
    /// </summary>
    internal sealed class DriverInstallProgress
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DriverInstallProgress"/> class.
        /// </summary>
        /// <param name="index">The driver's index, from 0.</param>
        /// <param name="total">The number of drivers.</param>
        /// <param name="driver">The driver.</param>
        /// <param name="installResult">Its result.</param>
        /// <param name="dpInstLog">DPInst's log of it.</param>
        public DriverInstallProgress(int index, int total, DriverLibraryDriver driver, DriverPackageInstallResult installResult, string dpInstLog)
        {
            this.Index = index;
            this.Total = total;
            this.Driver = driver;
            this.InstallResult = installResult;
            this.DPInstLog = dpInstLog;
        }

        /// <summary>Gets the driver's index, from 0.</summary>
        public int Index { get; }

        /// <summary>Gets the number of drivers.</summary>
        public int Total { get; }

        /// <summary>Gets the driver.</summary>
        public DriverLibraryDriver Driver { get; }

        /// <summary>Gets the driver's result.</summary>
        public DriverPackageInstallResult InstallResult { get; }

        /// <summary>Gets DPInst's log of the driver.</summary>
        public string DPInstLog { get; }
    }
}
