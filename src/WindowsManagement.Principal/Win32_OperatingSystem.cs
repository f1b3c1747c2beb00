using System;
using System.Linq;
using System.ServiceModel;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core.Channels.ValidatedNamedPipe;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The WCF service for Win32_OperatingSystem: the operating system's facts, the reboot, and the client handshake.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal class Win32_OperatingSystem : IWin32_OperatingSystem
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Win32_OperatingSystem));

        /// <summary>
        /// Get the operating system with all properties.
        /// </summary>
        /// <returns>The operating system; an empty model when WMI fails.</returns>
        public Win32_OperatingSystemModel Get()
        {
            try
            {
                return new Win32_OperatingSystemModelFinal(FrameworkCore.WMI.OperatingSystem.GetInstances().Single());
            }
            catch (Exception exception)
            {
                _Logger.Error(exception.ToString(), exception);
                return new Win32_OperatingSystemModel();
            }
        }

        /// <summary>
        /// Get the operating system with the selected properties.
        /// </summary>
        /// <param name="selectedProperties">The selected properties's name.</param>
        /// <returns>The operating system; an empty model when WMI fails.</returns>
        public Win32_OperatingSystemModel Get(string[] selectedProperties)
        {
            try
            {
                return new Win32_OperatingSystemModelFinal(FrameworkCore.WMI.OperatingSystem.GetInstances().Single(), selectedProperties);
            }
            catch (Exception exception)
            {
                _Logger.Error(exception.ToString(), exception);
                return new Win32_OperatingSystemModel();
            }
        }

        /// <summary>
        /// Restarts the computer. A refusal by Windows reaches the client as a fault.
        /// </summary>
        public void Reboot()
        {
            _Logger.Info("Reboot requested");
            uint result = FrameworkCore.WMI.OperatingSystem.GetInstances().Single().Reboot();
            if (result != 0)
            {
                _Logger.Error($"Reboot refused by Windows with code {result}");
                throw new InvalidOperationException($"Win32_OperatingSystem.Reboot returned {result}");
            }
        }

        /// <summary>
        /// Registers the calling client process with this module's validated channel.
        /// </summary>
        /// <param name="processName">The client's main module name.</param>
        /// <param name="securityKey">The client's initial sequence.</param>
        public void InitSecurity(string processName, long securityKey)
        {
            ValidatedNamedPipeInit.InitializeCallingProcess(processName, securityKey);
        }
    }
}
