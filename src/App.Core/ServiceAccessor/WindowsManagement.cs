/*
 * Calls the WindowsManagement.Principal service to read the last boot time, request a reboot, and
 * list volumes and encryptable volumes. Most calls go through ServiceHandler<T>. The handler
 * builds a contract proxy from the factory when constructed, runs one action, retries on
 * EndpointNotFoundException, and then disposes the proxy. Failed reads are logged and return a
 * default value: an empty list, or default(DateTime) for the boot time.
 */
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.ServiceShell.Core.Channels.WCFServiceModel;
using Torritix.Obviria.WindowsManagement;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Torritix.App.Core.ServiceAccessor
{
    public class WindowsManagement
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(WindowsManagement));

        public static DateTime LastRebootTime()
        {
            // Stays at DateTime.MinValue if no attempt succeeds, because ExecuteCommand swallows
            // the errors. An exception while creating the handler still propagates.
            DateTime lastRebootTime = new DateTime();
            var handler = new ServiceHandler<IWin32_OperatingSystem>(ServiceFactoryPool.Get("WindowsManagement.Principal"));
            handler.ExecuteCommand(service =>
            {
                lastRebootTime = service.Get().LastBootUpTime;
            });
            return lastRebootTime;
        }

        public static bool DoSystemRestart()
        {
            bool isSuccess;
            IServiceFactory serviceFactory = ServiceFactoryPool.Get("WindowsManagement.Principal");
            // The reboot is attempted once with no retry. Any exception is logged and reported as
            // false, and the using disposes the proxy afterwards. An exception from Create itself
            // propagates.
            using (serviceFactory.Create<IWin32_OperatingSystem>(out IWin32_OperatingSystem service))
                try
                {
                    service.Reboot();
                    isSuccess = true;
                }
                catch (Exception e)
                {
                    _logger.Error("Error Occurred.", e);
                    isSuccess = false;
                }
            return isSuccess;
        }

        public static List<Win32_EncryptableVolumeModel> GetEncryptableVolumes()
        {
            List<Win32_EncryptableVolumeModel> result = new List<Win32_EncryptableVolumeModel>();
            try
            {
                // The handler is constructed inside the try, so a failure creating the proxy is
                // also logged and yields an empty list.
                var handler = new ServiceHandler<IWin32_EncryptableVolume>(ServiceFactoryPool.Get("WindowsManagement.Principal"));
                handler.ExecuteCommand(service =>
                {
                    var models = service.Get();
                    // A null or empty array from the service leaves the result empty rather than
                    // failing.
                    if (models != null && models.Length > 0)
                    {
                        foreach (var model in models)
                        {
                            result.Add(model);
                        }
                    }
                });
            }
            catch (Exception e)
            {
                _logger.Debug("Exception while trying to get list of encryptable volumes", e);
            }
            return result;
        }

        public static List<Win32_VolumeModel> GetVolumes()
        {
            List<Win32_VolumeModel> result = new List<Win32_VolumeModel>();
            try
            {
                // Same pattern as GetEncryptableVolumes: a proxy failure or read failure is logged
                // at debug level, and the caller gets an empty list.
                var handler = new ServiceHandler<IWin32_Volume>(ServiceFactoryPool.Get("WindowsManagement.Principal"));
                handler.ExecuteCommand(service =>
                {
                    var models = service.Get();
                    if (models != null && models.Length > 0)
                    {
                        foreach (var model in models)
                        {
                            result.Add(model);
                        }
                    }
                });
            }
            catch (Exception e)
            {
                _logger.Debug("Exception while trying to get list of volumes", e);
            }
            return result;
        }
    }

    /// <summary>
    /// Generic WCF Service handling call for ExecuteCommand.
    /// </summary>
    /// <typeparam name="T">The type parameter.</typeparam>
    public sealed class ServiceHandler<T>
    {
        /// <summary>
        /// Singleton logger.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ServiceHandler<T>));

        /// <summary>
        /// The service factory.
        /// </summary>
        private IServiceFactory _serviceFactory;

        /// <summary>
        /// Disposable releaser 
        /// </summary>
        private IDisposable disposableReleaser;

        /// <summary>
        /// The generic contract reference.
        /// </summary>
        private T contract;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceHandler{T}" /> class.
        /// </summary>
        /// <param name="serviceFactory">The service factory.</param>
        public ServiceHandler(IServiceFactory serviceFactory)
        {
            _serviceFactory = serviceFactory;
            // The proxy is created immediately. disposableReleaser owns its lifetime and is
            // replaced whenever the contract is recreated after an endpoint failure.
            disposableReleaser = _serviceFactory.Create<T>(out contract);
        }

        /// <summary>
        /// Finalizer releases the current proxy through disposableReleaser when the handler is
        /// garbage-collected.
        /// </summary>
        ~ServiceHandler()
        {
            disposableReleaser?.Dispose();
        }

        /// <summary>
        /// Executes the command safely with adequate retries.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="tryCount">The try count.</param>
        public void ExecuteCommand(Action<T> action, int tryCount = 3)
        {
            // The finally disposes the proxy whatever the outcome, so each handler instance
            // supports a single ExecuteCommand call.
            try
            {
                int backOffInSeconds = 1;
                // A tryCount of zero or less skips the loop entirely; the action never runs and
                // the proxy is only disposed.
                for (int i = 0; i < tryCount; i++)
                {
                    // The delay grows by 5 seconds per attempt. With the default tryCount of 3,
                    // the waits are 6, 11 and 16 seconds, and a wait also follows the last failed
                    // attempt.
                    backOffInSeconds = backOffInSeconds + 5;

                    TimeSpan delayTime = TimeSpan.FromSeconds(backOffInSeconds);
                    try
                    {
                        action.Invoke(contract);
                        // Success returns at once, and the finally still disposes the proxy.
                        return;
                    }
                    catch (System.ServiceModel.EndpointNotFoundException e)
                    {
                        _Logger.Error("Endpoint Not Found Exception Occurred.", e);
                        Thread.Sleep(delayTime);

                        // Re-create the service.
                        disposableReleaser?.Dispose();
                        // Rebuilds the proxy so the next attempt uses a fresh channel. If Create
                        // throws here, the exception escapes ExecuteCommand.
                        disposableReleaser = _serviceFactory.Create(out contract);
                    }
                    catch (Exception e)
                    {
                        // Any other exception stops at once without a retry and is not rethrown.
                        // The caller gets no signal, so its captured results keep their initial
                        // values.
                        _Logger.Error("Exception Occurred.", e);
                        return;
                    }
                }
            }
            finally
            {
                disposableReleaser?.Dispose();
            }
        }
    }
}
