/*
 * Serves the volume list by running Volume.GetInstances() and wrapping each result in a
 * Win32_VolumeModelFinal, with either all properties or only the selected ones. Both methods share
 * the same loop and the same failure handling: any exception is logged and an empty array is
 * returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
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
    internal class Win32_Volume : IWin32_Volume
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Win32_Volume));

        /// <summary>
        /// Get all instance.
        /// </summary>
        /// <returns>All instances.</returns>
        public Win32_VolumeModel[] Get()
        {
            try
            {
                // Each call runs a new query. The output array is sized from its Count and filled
                // in enumeration order.
                Volume.VolumeCollection instances = Volume.GetInstances();
                Win32_VolumeModel[] outputs = new Win32_VolumeModel[instances.Count];
                IEnumerator enumerator = instances.GetEnumerator();
                for (int i = 0; i < instances.Count; i++)
                {
                    // The enumerator is advanced once per slot before Current is read, so slot i
                    // holds the i-th volume returned.
                    enumerator.MoveNext();
                    Volume volume = (Volume)enumerator.Current;

                    outputs[i] = new Win32_VolumeModelFinal(volume);
                }

                return outputs;
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, becomes the log message. Any
                // volumes built before the failure are discarded, so callers get the same empty
                // array for a failed query as for a machine with no volumes.
                _Logger.Error(ex.ToString(), ex);
                return new Win32_VolumeModel[0];
            }
        }

        /// <summary>
        /// Get all instance with selected properties.
        /// </summary>
        /// <param name="selectedProperties">The selected properties's name.</param>
        /// <returns>All instances with selected properties.</returns>
        public Win32_VolumeModel[] Get(string[] selectedProperties)
        {
            try
            {
                Volume.VolumeCollection instances = Volume.GetInstances();
                Win32_VolumeModel[] outputs = new Win32_VolumeModel[instances.Count];
                IEnumerator enumerator = instances.GetEnumerator();
                for (int i = 0; i < instances.Count; i++)
                {
                    enumerator.MoveNext();
                    Volume volume = (Volume)enumerator.Current;

                    // The same selectedProperties array is passed to every volume, so all returned
                    // models carry the same subset of properties.
                    outputs[i] = new Win32_VolumeModelFinal(volume, selectedProperties);
                }

                return outputs;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.ToString(), ex);
                return new Win32_VolumeModel[0];
            }
        }
    }
}
