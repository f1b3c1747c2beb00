/*
 * Reads the local machine's single WMI computer-system record through
 * FrameworkCore.WMI.ComputerSystem, wraps it in ComputerSystemModelFinal and serves it over WCF.
 * Exceptions never reach the caller: both Get overloads log and return null, and GetManufacturer
 * logs and returns a text starting with "Exception: ".
 */
using System;
using System.Linq;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.WindowsManagement
{
    using System.ServiceModel;

    /// <summary>
    /// InstanceContextMode.Single makes WCF route every call to one shared instance; the class
    /// holds only the static logger, so calls share no per-call state.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    internal sealed class ComputerSystem : IComputerSystem
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ComputerSystem));

        public ComputerSystemModel Get()
        {
            try
            {
                // Single() throws when WMI yields zero or several instances, so such a result
                // lands in the catch and the caller gets null.
                return new ComputerSystemModelFinal(
                    FrameworkCore.WMI.ComputerSystem.GetInstances().Cast<FrameworkCore.WMI.ComputerSystem>().Single());
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.Message, ex);
            }

            return null;
        }

        public ComputerSystemModel Get(string[] selectedProperties)
        {
            try
            {
                // The same selectedProperties list limits both the WMI query and the names the
                // model copies.
                return new ComputerSystemModelFinal(
                    FrameworkCore.WMI.ComputerSystem.GetInstances(selectedProperties).Cast<FrameworkCore.WMI.ComputerSystem>().Single(), selectedProperties);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.Message, ex);
            }

            return null;
        }

        public string GetManufacturer()
        {
            try
            {
                var computerSystem = new ComputerSystemModelFinal(
                    FrameworkCore.WMI.ComputerSystem.GetInstances().Cast<FrameworkCore.WMI.ComputerSystem>().Single());

                // The mapping receives Manufacturer after any demo-mode override applied by the
                // model, together with the OEM strings.
                string manufacturer = ComputerSystemHelper.MapToManufacturer(
                    computerSystem.Manufacturer,
                    computerSystem.OEMStringArray);

                _Logger.Info("The computer manufacturer is '" + manufacturer + "'");
                return manufacturer;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.Message, ex);
                // On failure, callers expecting a manufacturer name get this text rather than
                // null.
                return "Exception: " + ex.Message;
            }
        }
    }
}
