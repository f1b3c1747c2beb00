/*
 * Serves the machine's System Restore points over WCF. It enumerates the WMI instances, wraps each
 * in SystemRestoreModelFinal and returns them as an array in enumeration order. On any failure,
 * both methods log the full exception text and return an empty array rather than null.
 */
using System;
using System.ServiceModel;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.WindowsManagement
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal class SystemRestore : ISystemRestore
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SystemRestore));

        /// <summary>
        /// These are explicit interface implementations, so the methods are reachable only through
        /// ISystemRestore.
        /// </summary>
        SystemRestoreModel[] ISystemRestore.Get()
        {
            try
            {
                var instances = FrameworkCore.WMI.SystemRestore.GetInstances();
                var results = new SystemRestoreModel[instances.Count];

                // The enumerator is advanced in step with index, so each slot of the array, sized
                // from Count up front, gets the instance at that position.
                var iter = instances.GetEnumerator();
                for (int index = 0; index < instances.Count; index++)
                {
                    iter.MoveNext();
                    var sr = (FrameworkCore.WMI.SystemRestore)iter.Current;
                    results[index] = new SystemRestoreModelFinal(sr);
                }

                return results;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.ToString(), ex);
                // An empty array is indistinguishable from a machine with no restore points; only
                // the log shows that a failure happened.
                return new SystemRestoreModel[0];
            }
        }

        SystemRestoreModel[] ISystemRestore.Get(string[] selectedProperties)
        {
            try
            {
                // The WMI query here fetches every property; selectedProperties only limits which
                // ones the model copies.
                var instances = FrameworkCore.WMI.SystemRestore.GetInstances();
                var results = new SystemRestoreModel[instances.Count];

                var iter = instances.GetEnumerator();
                for (int index = 0; index < instances.Count; index++)
                {
                    iter.MoveNext();
                    var sr = (FrameworkCore.WMI.SystemRestore)iter.Current;
                    results[index] = new SystemRestoreModelFinal(sr, selectedProperties);
                }

                return results;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.ToString(), ex);
                return new SystemRestoreModel[0];
            }
        }
    }
}
