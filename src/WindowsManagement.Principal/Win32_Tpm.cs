using System;
using System.Management;
using System.ServiceModel;
using Torritix.Obviria.FrameworkCore.WMI;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.WindowsManagement

{
    /// <summary>
    /// The WCF service implementation.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal class Win32_Tpm : IWin32_Tpm
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Win32_Tpm));

        /// <summary>
        /// Get an object with all properties.
        /// </summary>
        /// <returns>An object with all properties.</returns>
        public Win32_TpmModel Get()
        {
            // A new Tpm is built on each call and nothing is caught here, so an exception while
            // reading it leaves the operation. The other services here log and return a default
            // instead.
            return new Win32_TpmModelFinal(new Tpm());
        }

        /// <summary>
        /// Get an object with selected properties
        /// </summary>
        /// <param name="selectedProperties">The selected properties's name.</param>
        /// <returns>An object with selected properties.</returns>
        public Win32_TpmModel Get(string[] selectedProperties)
        {
            // This is the same as Get(), with only the named properties copied.
            return new Win32_TpmModelFinal(new Tpm(), selectedProperties);
        }
    }
}
