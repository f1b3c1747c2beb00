/*
 * Hosts the module container as a Windows service. On start it exposes the ModuleManager singleton
 * through a WCF endpoint. It scans the Service folder in a throwaway AppDomain to classify each
 * DLL, then registers the valid ones in priority order before opening the host. On stop or
 * shutdown it moves the shared service-state monitor through its stopping states. It unregisters
 * every module, disposes the monitor and closes the host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Collections;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.FrameworkCore.Validation;
using Torritix.Obviria.Logger.Extensions;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.ServiceShell.Core.Configuration;
using Torritix.Obviria.ServiceShell.Core.Triggers;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.ServiceShell
{
    /// <summary>
    /// Service entry object run by Program. _ServiceHost is set in OnStart and used by OnStop and
    /// OnShutdown, so those two rely on OnStart having opened the host.
    /// </summary>
    internal class Main : ServiceBase
    {
        /// <summary>
        /// Milliseconds OnStop and OnShutdown wait after publishing the stopping state and before
        /// unloading modules.
        /// </summary>
        private const int STOPPING_PAUSE_DELAY = 2000;
        private static readonly Torritix.Obviria.Logger.ILog _Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(Main));
        /// <summary>
        /// Assigned only after Open succeeds in OnStart, so it stays null if startup threw.
        /// </summary>
        private ServiceHost _ServiceHost;
        private IContainer components;

        public Main()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A failed trigger renewal is only logged as a warning and does not stop startup; any
        /// exception after that point is logged and rethrown to the service runtime.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // Open and renew trigger file.
            if (ServiceTrigger.Open().Update(this.ServiceName))
            {
                Main._Logger.Info("ServiceShell trigger renewed");
            }
            else
            {
                Main._Logger.Warn("ServiceShell trigger renew failed");
            }

            try
            {
                // The host is built around one ModuleManager instance, which is what the
                // ServiceBehavior single-instance mode on ModuleManager requires; later code
                // reaches it again through SingletonInstance.
                ServiceHost serviceHost = new ServiceHost(new ModuleManager());

                // All four WCF timeouts for the ModuleContainer binding come from ServiceCfg, so
                // slow module calls are tuned in configuration rather than here.
                BindingEndpoint moduleContainerBindingEndpoint =
                    BindingEndpointFactory.Create(
                        "ModuleContainer",
                        null,
                        binding =>
                        {
                            binding.OpenTimeout = ServiceCfg.ModuleContainer.OpenTimeout;
                            binding.CloseTimeout = ServiceCfg.ModuleContainer.CloseTimeout;
                            binding.ReceiveTimeout = ServiceCfg.ModuleContainer.ReceiveTimeout;
                            binding.SendTimeout = ServiceCfg.ModuleContainer.SendTimeout;
                        });

                // Exposes the IModuleContainer contract of the singleton on the factory-built
                // binding and address.
                serviceHost.AddServiceEndpoint(
                    typeof(IModuleContainer),
                    moduleContainerBindingEndpoint.Binding,
                    moduleContainerBindingEndpoint.EndpointAddress);

                // The sorted list below uses a comparer that never returns 0, so Add never sees a
                // duplicate key and several DLLs can share one priority. Entries only come back by
                // enumeration, in ascending priority; a lookup by key would find nothing.
                if (ServiceCfg.RegisterAllModulesUponStartup)
                {
                    // We need to list the services to be loaded in certain order because one service can depend on the other.
                    // We sort the loading of the managed services based on the ModuleType value.
                    SortedList<int, string> validModulePathNames = new SortedList<int, string>(Comparer<int>.Create((left, right) => left < right ? -1 : 1));

                    // Validate D-Library and service modules.
                    // To keep them from loading in this application domain we need to create another application domain
                    // and do the validation.
                    AppDomain validationAppDomain = AppDomain.CreateDomain("ModuleValidation", null, AppDomain.CurrentDomain.SetupInformation);

                    // Prevent unloading this app domain by the garbage collector.
                    validationAppDomain.InitializeLifetimeService();

                    // Catch unhandled exceptions.
                    validationAppDomain.UnhandledException += ModuleValidation_UnhandledException;

                    // The finally block unloads the validation domain even if scanning throws, so
                    // the scanned DLLs are not kept loaded.
                    try
                    {
                        // Do the assembly validation.
                        validationAppDomain.DoCallBack(ConfigureConfiguration.Default);
                        // Configuration and logging must be initialized inside the new domain
                        // before the scanner is created there, because the scanner runs in that
                        // domain.
                        validationAppDomain.DoCallBack(ConfigureLogManager.Default);

                        Type moduleScannerType = typeof(ModuleScanner);

                        // The scanner object lives in the validation domain and is reached through
                        // a proxy, so each Scan loads the DLL there and not in the service domain.
                        ModuleScanner moduleScanner = (ModuleScanner)validationAppDomain.CreateInstanceAndUnwrap(moduleScannerType.Assembly.FullName,
                            moduleScannerType.FullName);

                        // Scan all service DLL module files to validate them.
                        string moduleFolderPath = Path.Combine(
                            Path.GetDirectoryName(this.GetType().Assembly.Location), "Service");

                        // Only DLLs directly in the Service folder next to this assembly are
                        // considered; subfolders are not searched.
                        foreach (string moduleFilePathName in Directory.EnumerateFiles(moduleFolderPath, "*.dll"))
                        {
                            // The scanner keeps state between files; Reset at the end of each pass
                            // clears it before the next DLL.
                            ModuleType moduleType = moduleScanner.Scan(moduleFilePathName);

                            int modulePriority;

                            // Priority sets load order: D-Library 0 first, then service stub 1,
                            // then service core 2. None and Unknown get -1 and are dropped. An
                            // enum value not listed here throws, which aborts OnStart.
                            switch (moduleType)
                            {
                                case ModuleType.None:
                                case ModuleType.Unknown:
                                    modulePriority = -1;
                                    break;

                                case ModuleType.DLibrary:
                                    modulePriority = 0;
                                    break;

                                case ModuleType.ServiceStub:
                                    modulePriority = 1;
                                    break;

                                case ModuleType.ServiceCore:
                                    modulePriority = 2;
                                    break;

                                default:
                                    throw new ArgumentOutOfRangeException("moduleType");
                            }

                            // For example, a plain DLL scanned as Unknown gets -1 and is never
                            // registered.
                            if (modulePriority >= 0)
                            {
                                validModulePathNames.Add(modulePriority, moduleFilePathName);
                            }

                            // Reset is skipped if Scan throws, but the finally block still tears
                            // down the domain.
                            moduleScanner.Reset();
                        }
                    }
                    finally
                    {
                        // The handler is detached before the unload so exceptions raised during
                        // teardown are not routed to it.
                        validationAppDomain.UnhandledException -= ModuleValidation_UnhandledException;
                        AppDomain.Unload(validationAppDomain);
                    }


               
                    // The state is set only when modules are registered at startup. A stop left by
                    // a self-update becomes a self-update restart; any other prior state becomes
                    // Starting.
                    ServiceStateMonitor serviceStateMonitor = StateMonitorFactory.CreateServiceInstance();
                    // Modules are registered with autoUnregister false, so they stay loaded until
                    // UnregisterAll runs on stop or shutdown, whatever their idle state.
                    if (serviceStateMonitor.CurrentServiceState == ServiceStateMonitor.ServiceStates.SelfUpdateStopped)
                    {
                        serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.SelfUpdateRestarting;
                    }
                    else
                    {
                        serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Starting;
                    }

                    // Register all service modules.
                    foreach (KeyValuePair<int, string> pair in validModulePathNames)
                    {
                        ((ModuleManager)serviceHost.SingletonInstance).Register(pair.Value, false);
                    }
                }

                // The host opens only after startup registration, so clients cannot reach the
                // container while modules are still being registered.
                serviceHost.Open();
                this._ServiceHost = serviceHost;

                // Logs the binding mode taken from the common configuration.
                Main._Logger.Info(
                    string.Format("ServiceShell started with {0}", CommonCfg.BindingMode));
                if (ServiceCfg.DemoMode.IsEnabled)
                {
                    Main._Logger.Debug("Demo Mode is ON: ServiceShell started in demo mode");
                }
            }
            catch (Exception e)
            {
                // Rethrowing lets the service runtime see the start failure instead of reporting a
                // running service.
                Main._Logger.Error("OnStart Error", e);
                throw;
            }
        }

        /// <summary>
        /// Exception logging is switched off first, and state is recorded as Stopping, or
        /// SelfUpdateStopping when an update is in progress. The code waits STOPPING_PAUSE_DELAY,
        /// unloads every module with the Stop reason, and then records the final state.
        /// </summary>
        protected override void OnStop()
        {
            // Avoid an unhandled exception on service stop.

            Torritix.Obviria.Logger.LogManager.IsExceptionEnabled = false;

            // UnregisterAll is called with count 0 for each token, which releases every reference
            // and unloads all modules, including those registered by clients.
            try
            {
                ServiceStateMonitor serviceStateMonitor = StateMonitorFactory.GetInstance();
                if (ServiceStateMonitor.IsSelfOrChainedUpdate(serviceStateMonitor.CurrentServiceState))
                {
                    serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.SelfUpdateStopping;
                }
                else
                {
                    serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Stopping;
                }

                // Unloading all modules without config service pausing

                Thread.Sleep(Main.STOPPING_PAUSE_DELAY);
                ((ModuleManager)this._ServiceHost.SingletonInstance).UnregisterAll(ModuleUnregisterReason.Stop);

                // Only a self-update stop ends in SelfUpdateStopped; OnStart reads that value on
                // the next start to choose SelfUpdateRestarting.
                if (serviceStateMonitor.CurrentServiceState == ServiceStateMonitor.ServiceStates.SelfUpdateStopping)
                {
                    serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.SelfUpdateStopped;
                }
                else
                {
                    serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Stopped;
                }
            }
            catch (Exception e)
            {
                Main._Logger.Error("OnStop Error", e);
                throw;
            }
            finally
            {
                // Completing service state.
                StateMonitorFactory.Dispose();

                // The monitor is disposed and the host closed in finally, so both happen even when
                // unloading throws and the exception is rethrown.
                this._ServiceHost.Close();
                Main._Logger.Info("ServiceShell stopped");
            }
        }

        /// <summary>
        /// Runs at system shutdown because CanShutdown is set. It follows OnStop step for step but
        /// uses the Shutdown reason and the ShuttingDown/Shutdown states.
        /// </summary>
        protected override void OnShutdown()
        {
            // Avoid an unhandled exception on service shutdown.

            Torritix.Obviria.Logger.LogManager.IsExceptionEnabled = false;

            try
            {
                ServiceStateMonitor serviceStateMonitor = StateMonitorFactory.GetInstance();
                // A self-update in progress still ends in SelfUpdateStopped rather than Shutdown,
                // so the next start can resume it.
                if (ServiceStateMonitor.IsSelfOrChainedUpdate(serviceStateMonitor.CurrentServiceState))
                {
                    serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.SelfUpdateStopping;
                }
                else
                {
                    serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.ShuttingDown;
                }

                // Unloading all modules without save health status to storage.

                Thread.Sleep(Main.STOPPING_PAUSE_DELAY);
                ((ModuleManager)this._ServiceHost.SingletonInstance).UnregisterAll(ModuleUnregisterReason.Shutdown);

                // Checking the state again after the unload keeps the self-update branch in step
                // with the choice made above.
                if (serviceStateMonitor.CurrentServiceState == ServiceStateMonitor.ServiceStates.SelfUpdateStopping)
                {
                    serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.SelfUpdateStopped;
                }
                else
                {
                    serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Shutdown;
                }
            }
            catch (Exception e)
            {
                Main._Logger.Error("OnShutdown Error", e);
                throw;
            }
            finally
            {
                // Completing service state.
                StateMonitorFactory.Dispose();

                // Closes the host even if unregistering failed.
                this._ServiceHost.Close();

                Main._Logger.Info("ServiceShell shutdown");
            }
        }

        /// <summary>
        /// Handles exceptions raised in the module validation domain. It breaks into an attached
        /// debugger, then logs only when the object is an Exception, naming the domain or using an
        /// empty name if the sender is not an AppDomain.
        /// </summary>
        private void ModuleValidation_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

            Exception exception = e.ExceptionObject as Exception;

            if (exception != null)
            {
                string appDomainFriendlyName = (sender as AppDomain)?.FriendlyName ?? String.Empty;
                Main._Logger.Error("Unhandled exception in '" + appDomainFriendlyName + "'", exception);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Setting CanShutdown is what makes the service runtime call OnShutdown.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanShutdown = true;
            this.ServiceName = "TorritixClientManagementService";
        }
    }
}
