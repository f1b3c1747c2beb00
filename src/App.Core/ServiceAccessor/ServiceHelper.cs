/*
 * Looks up Windows services by name to tell whether a service is installed and whether it is
 * currently running. Each lookup enumerates all services and matches the name with ordinal,
 * case-sensitive equality. Any exception is logged at debug level and turned into false or null
 * instead of being thrown.
 */
using Torritix.Obviria.Logger;
using System;
using System.Linq;
using System.ServiceProcess;

namespace Torritix.App.Core.ServiceAccessor
{
    public static class ServiceHelper
    {
        /// <summary>
        /// Singleton logger.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ServiceHelper));

        public static bool ServiceAvailability(string serviceName)
        {
            try
            {
                _Logger.Debug("Checking for service availability: " + serviceName);
                // An exception while enumerating also gives false, so callers cannot tell an
                // uninstalled service from a failed query.
                return ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName) != null;
            }
            catch (Exception e)
            {
                _Logger.Debug("Exception Occurred. Details: " + e);
                return false;
            }
        }

        /// <summary>
        /// Returns the first controller whose name matches, or null if none matches or enumeration
        /// fails; the caller must dispose the result.
        /// </summary>
        private static System.ServiceProcess.ServiceController FindService(string serviceName)
        {
            try
            {
                _Logger.Debug("Entering FindService() method with ServiceName: " + serviceName);
                return ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
            }
            catch (Exception e)
            {
                _Logger.Debug("Exception Occurred. Details: " + e);
                return null;
            }
        }

        public static bool GetServiceRunningStatus(string serviceName)
        {
            _Logger.Debug($"Checking service status : {serviceName}");

            // Services are enumerated twice, here and again in FindService. A service removed
            // between the two lookups gives null, which is handled below.
            if (!ServiceAvailability(serviceName))
                return false;

            ServiceController sc = null;
            try
            {
                sc = FindService(serviceName);
                if (sc == null)
                {
                    _Logger.Debug("Service controller not found.");
                    return false;
                }

                _Logger.Debug("Service controller found.");

                ServiceControllerStatus status = sc.Status;
                _Logger.Debug("Service controller status: " + status);

                // Only Running maps to true. Stopped, Paused, every pending state and any unlisted
                // value count as not running.
                switch (status)
                {
                    case ServiceControllerStatus.Stopped:
                    case ServiceControllerStatus.StartPending:
                    case ServiceControllerStatus.StopPending:
                    case ServiceControllerStatus.ContinuePending:
                    case ServiceControllerStatus.PausePending:
                    case ServiceControllerStatus.Paused:
                        return false;
                    case ServiceControllerStatus.Running:
                        return true;
                    default:
                        return false;
                }
            }
            catch (Exception e)
            {
                _Logger.Debug("Exception Occurred. Details: " + e);
                return false;
            }
            finally
            {
                // Runs on every exit path, including the early returns inside the try, so the
                // found controller is always released.
                sc?.Dispose();
            }
        }
    }
}
