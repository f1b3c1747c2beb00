using System;
using System.Globalization;
using System.IO;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.ServiceShell.Core.Triggers
{
    /// <summary>
    /// The service's trigger file, <c>&lt;service data folder&gt;/ServiceTrigger</c>: the service renews it at each
    /// start with its name and the start time, so that a watcher of the file learns that the service (re)started.
    /// </summary>
    public sealed class ServiceTrigger
    {
        /// <summary>The trigger file name.</summary>
        public const string TriggerFileName = "ServiceTrigger";

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ServiceTrigger));

        private ServiceTrigger(string triggerFilePath)
        {
            this.TriggerFilePath = triggerFilePath;
        }

        /// <summary>The path of the trigger file.</summary>
        public string TriggerFilePath { get; }

        /// <summary>Opens the trigger of the service data folder.</summary>
        public static ServiceTrigger Open()
        {
            return new ServiceTrigger(Path.Combine(FilePathUtility.UpdateServiceFullPath, TriggerFileName));
        }

        /// <summary>
        /// Renews the trigger file: writes the service name and the current UTC time (round-trip format), one per line.
        /// </summary>
        /// <param name="serviceName">The name of the starting service.</param>
        /// <returns>True when the file was written.</returns>
        public bool Update(string serviceName)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(this.TriggerFilePath));
                File.WriteAllLines(
                    this.TriggerFilePath,
                    new[] { serviceName, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture) });
                return true;
            }
            catch (Exception exception)
            {
                _Logger.Warn($"Unable to renew the trigger file '{this.TriggerFilePath}'", exception);
                return false;
            }
        }
    }
}
