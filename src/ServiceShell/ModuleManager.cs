/*
 * Keeps a reference-counted registry of module containers, each loading one signed assembly into
 * its own AppDomain. Four maps are kept in step under one lock: full path to container, token to
 * path, module GUID to paths, and module name to paths. Register adds to every map or reuses an
 * existing entry. Unregister removes from every map once the last reference is released. The first
 * assembly registered for a GUID or name is the primary one returned by Request. Auto-unregister
 * references are dropped by a background task when the container reports idle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.ServiceModel;
using Torritix.Obviria.Logger.Extensions;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.FrameworkCore.Collections;
using Torritix.Obviria.FrameworkCore.Validation;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.ServiceShell.Core.Configuration;
using Torritix.Obviria.ServiceShell.Loader;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.ServiceShell
{
    /// <summary>
    /// The single instance is shared by all WCF calls, so every public method takes _RootSync
    /// before touching the maps.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public sealed class ModuleManager : IModuleContainer, IModuleManager
    {
        #region Local storage types

        // For each module path name.
        private sealed class ContainerInfo
        {
            /// <summary>
            /// Owns the loaded module; each Register call on the same path adds one reference to
            /// it.
            /// </summary>
            public ServiceFactoryContainer Container { get; set; }

            /// <summary>
            /// How many of the container's references came from auto-unregister registrations; the
            /// idle handler releases exactly this many.
            /// </summary>
            public int AutoUnregisterCount { get; set; }
        }

        // For each module GUID.
        private sealed class ModuleInfo
        {
            /// <summary>
            /// Both properties are read-only, so changing which entry is primary means replacing
            /// the ModuleInfo.
            /// </summary>
            public string AssemblyPathName { get; }

            public bool IsPrimary { get; }


            public ModuleInfo(string assemblyPathName, bool isPrimary)
            {
                this.AssemblyPathName = assemblyPathName;
                this.IsPrimary = isPrimary;
            }
        }

        #endregion Local storage types


        #region Private data

        private static readonly Torritix.Obviria.Logger.ILog _Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(ModuleManager));

        /// <summary>
        /// Guards all four maps so they never disagree, for example a token whose path has no
        /// container.
        /// </summary>
        private readonly object _RootSync = new object();   // Sync lock.

        // By path name.
        private readonly Dictionary<string, ContainerInfo> _PathNameToContainerInfoMap =
            new Dictionary<string, ContainerInfo>(StringComparer.OrdinalIgnoreCase);

        // By token.
        private readonly Dictionary<Guid, string> _TokenToPathNameMap = new Dictionary<Guid, string>();

        // By module GUID.
        private readonly Dictionary<Guid, OrderedDictionary<string, ModuleInfo>> _ModuleGuidToInfoMap =
            new Dictionary<Guid, OrderedDictionary<string, ModuleInfo>>();

        // By module name.
        private readonly Dictionary<string, OrderedDictionary<string, ModuleInfo>> _ModuleNameToInfoMap =
            new Dictionary<string, OrderedDictionary<string, ModuleInfo>>();

        #endregion Private data

        #region Loaded module methods

        /// <summary>
        /// Returns the factory descriptor of the loaded container, or null when the file is
        /// missing, the signature check fails or Load returns false.
        /// </summary>
        public ServiceFactoryDescriptor Register(string assemblyPathName, bool autoUnregister)
        {
            lock (this._RootSync)
            {
                // Relative paths are made absolute, and the path map ignores case, so "x\\A.dll"
                // and "X\\a.dll" from the same folder resolve to one container.
                assemblyPathName = Path.GetFullPath(assemblyPathName);

                ModuleManager._Logger.Info(
                    $"'{assemblyPathName}' module registration is requested (autoUnregister = {autoUnregister})");

                // If we already loaded it - just increment AddRef.
                ContainerInfo existingContainerInfo;
                // A repeat registration only adds a reference and returns the existing descriptor;
                // the signature is not checked again.
                if (this._PathNameToContainerInfoMap.TryGetValue(assemblyPathName, out existingContainerInfo))
                {
                    // With autoUnregister true the count goes from 1 to 2, so two references are
                    // released when the module next goes idle.
                    existingContainerInfo.AutoUnregisterCount += autoUnregister ? 1 : 0;
                    existingContainerInfo.Container.AddRef();
                    return existingContainerInfo.Container.FactoryDescriptor;
                }
                else
                {
                    // A new file is loaded only if it exists and the verification provider's
                    // signature check passes.
                    if (ModuleManager.IsAssemblySignatureValid(assemblyPathName))
                    {
                        // This ServiceFactoryContainer will be released by this code or by the state change handler below.
                        ServiceFactoryContainer container = new ServiceFactoryContainer();
                        // While this still points at the container, the finally block releases it.
                        // That happens when Load returns false or anything below throws before the
                        // container is stored.
                        ServiceFactoryContainer transferContainer = container; // Use this reference to avoid release in 'finally' after successful load.
                        try
                        {
                            // The handler is attached only after a successful load, since it looks
                            // the container up by its path.
                            if (container.Load(assemblyPathName))
                            {
                                container.StateChanged += this.ServiceFactoryContainer_StateChanged;

                                this._PathNameToContainerInfoMap.Add(
                                    assemblyPathName,
                                    new ContainerInfo()
                                    {
                                        Container = container,
                                        AutoUnregisterCount = autoUnregister ? 1 : 0
                                    });
                                // Ownership passes to the map at this point, so the finally block
                                // leaves the container loaded.
                                transferContainer = null;

                                ServiceFactoryDescriptor serviceFactoryDescriptor = container.FactoryDescriptor;
                                // The token is the handle clients later pass to Unregister.
                                this._TokenToPathNameMap[serviceFactoryDescriptor.Token] = assemblyPathName;

                                // The first path seen for a GUID or name becomes the primary;
                                // later paths are kept as non-primary.
                                ModuleManager.AddModuleInfo(
                                    this._ModuleGuidToInfoMap, container.ModuleGuid, assemblyPathName);
                                ModuleManager.AddModuleInfo(
                                    this._ModuleNameToInfoMap, container.ModuleName, assemblyPathName);

                                ModuleManager._Logger.Info($"'{assemblyPathName}' is registered");

                                return serviceFactoryDescriptor;
                            }
                        }
                        finally
                        {
                            // On unload of ServiceFactoryContainer the module assembly file will be released.
                            transferContainer?.Release(ModuleUnregisterReason.Stop);
                        }
                    }
                    else
                    {
                        ModuleManager._Logger.Error(
                            $"'{assemblyPathName}' cannot be registered because the signature is not valid");
                    }
                }
            }

            // Reached only when loading failed or the signature was rejected; successful paths
            // return inside the lock.
            return null;
        }

        /// <summary>
        /// Looks up an already loaded module by GUID and returns its primary container's
        /// descriptor, or null. It never loads anything.
        /// </summary>
        public ServiceFactoryDescriptor Request(Guid moduleGuid)
        {
            lock (this._RootSync)
            {
                return this.Request(this._ModuleGuidToInfoMap, moduleGuid);
            }
        }

        public ServiceFactoryDescriptor Request(string moduleName)
        {
            lock (this._RootSync)
            {
                return this.Request(this._ModuleNameToInfoMap, moduleName);
            }
        }

        /// <summary>
        /// A client call releases exactly one reference; the module unloads only when no references
        /// remain.
        /// </summary>
        public bool Unregister(Guid token)
        {
            lock (this._RootSync)
            {
                return this.Unregister(ModuleUnregisterReason.Stop, token, 1);
            }
        }

        /// <summary>
        /// Forces every module out by releasing all its references, used on service stop and
        /// shutdown.
        /// </summary>
        public void UnregisterAll(ModuleUnregisterReason unregisterReason)
        {
            List<Guid> tokens;
            lock (this._RootSync)
            {
                // The tokens are copied under the lock because Unregister removes entries from the
                // token map while this loop runs.
                tokens = this._TokenToPathNameMap.Select(pair => pair.Key).ToList();
            }

            // Count 0 makes Unregister release until the reference count reaches zero.
            foreach (Guid token in tokens)
            {
                this.Unregister(unregisterReason, token, 0);
            }
        }

        #endregion Loaded module methods

        #region Private methods

        /// <summary>
        /// Shared by both Request overloads. It returns the descriptor of the first primary entry
        /// for the key, and null if the key is unknown or no primary is present. For example, if
        /// A.dll and then B.dll register with the same GUID, A.dll's container is returned.
        /// </summary>
        private ServiceFactoryDescriptor Request<TKey>(
            Dictionary<TKey, OrderedDictionary<string, ModuleInfo>> moduleToInfoMap,
            TKey key)
        {
            OrderedDictionary<string, ModuleInfo> moduleInfoMap;
            if (moduleToInfoMap.TryGetValue(key, out moduleInfoMap))
            {
                // A non-primary entry is never returned, even if it is the only one loaded.
                ModuleInfo primaryModuleInfo =
                    moduleInfoMap.Select(item => item.Value).FirstOrDefault(item => item.IsPrimary);

                ContainerInfo containerInfo;
                if ((primaryModuleInfo != null) &&
                    this._PathNameToContainerInfoMap.TryGetValue(primaryModuleInfo.AssemblyPathName, out containerInfo))
                {
                    return containerInfo.Container.FactoryDescriptor;
                }
            }

            return null;
        }

        /// <summary>
        /// With count &gt; 0 this releases exactly count references. With count 0 it releases until
        /// the container reports zero references. It returns true when the token's container was
        /// found, even if references remain.
        /// </summary>
        private bool Unregister(ModuleUnregisterReason unregisterReason, Guid token, int count)
        {
            // Negative counts are rejected because neither loop below handles them.
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count), count, "count must be greater or equal to 0");
            }

            string assemblyPathName;
            if (this._TokenToPathNameMap.TryGetValue(token, out assemblyPathName))
            {
                ModuleManager._Logger.Info($"'{assemblyPathName}' module unregistration is requested");

                // Retrieve module GUID for the module service,
                // so that we can remove the module GUID mapping when there is no more module service from the GUID.
                ContainerInfo containerInfo;
                if (this._PathNameToContainerInfoMap.TryGetValue(assemblyPathName, out containerInfo))
                {
                    Guid moduleGuid = containerInfo.Container.ModuleGuid;
                    string moduleName = containerInfo.Container.ModuleName;

                    // Release the service container.
                    int addRefCount;
                    // For example, count 3 releases three times as count goes 3, 2, 1, 0, and
                    // addRefCount keeps the last reported reference count.
                    if (count > 0)
                    {
                        // The do-while always releases at least once, so a positive count never
                        // releases zero times.
                        do
                        {
                            addRefCount = containerInfo.Container.Release(unregisterReason);
                        } while (--count > 0);
                    }
                    else
                    {
                        // Stops as soon as Release reports 0, which fully unloads the container.
                        do
                        {
                            addRefCount = containerInfo.Container.Release(unregisterReason);
                        } while (addRefCount > 0);
                    }

                    // Release if this is the last reference.
                    if (addRefCount == 0)
                    {
                        // Every map is cleaned only at zero references. The GUID and name were
                        // read before the releases so the index entries can still be found.
                        this._PathNameToContainerInfoMap.Remove(assemblyPathName);
                        this._TokenToPathNameMap.Remove(token);

                        ModuleManager.RemoveModuleInfo(this._ModuleGuidToInfoMap, moduleGuid, assemblyPathName);
                        ModuleManager.RemoveModuleInfo(this._ModuleNameToInfoMap, moduleName, assemblyPathName);

                        ModuleManager._Logger.Info($"'{assemblyPathName}' is unregistered");
                    }

                    return true;
                }
                else
                {
                    // Clears a token whose path has no container, so the maps stay consistent; the
                    // call still returns false.
                    this._TokenToPathNameMap.Remove(token);
                }
            }

            return false;
        }

        /// <summary>
        /// Async void handler for the container's StateChanged event, which ModuleManager
        /// subscribes to in Register. Its sender must be the ServiceFactoryContainer itself.
        /// </summary>
        private async void ServiceFactoryContainer_StateChanged(
            object sender, ValueChangeEventArgs<ServiceState> e)
        {
            ServiceFactoryContainer container = (ServiceFactoryContainer)sender;

            // Unregister the auto-registered references once the service is idle.
            if (e.Next == ServiceState.Idle)
            {
                // The work runs on a separate task, so the lock is not taken on the thread that
                // raised the event.
                await Task.Factory.StartNew(() =>
                {
                    lock (this._RootSync)
                    {
                        ContainerInfo containerInfo;
                        // The state is checked again under the lock because the container may have
                        // left Idle or been unregistered since the event fired.
                        if (this._PathNameToContainerInfoMap.TryGetValue(container.ModulePathName, out containerInfo) &&
                            (containerInfo.Container.State == ServiceState.Idle) && (containerInfo.AutoUnregisterCount > 0))
                        {
                            ModuleManager._Logger.Info(
                                $"Confirmed idle state for '{container.ModuleName}' with {containerInfo.AutoUnregisterCount} auto-registered references to unregister");
                            // Releases only the auto-registered references. References from
                            // autoUnregister false registrations keep the module loaded.
                            this.Unregister(ModuleUnregisterReason.Stop, container.FactoryDescriptor.Token, containerInfo.AutoUnregisterCount);
                            containerInfo.AutoUnregisterCount = 0;
                        }
                    }
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Returns false for a missing file, or when the verification check throws; the exception
        /// is only logged at debug level.
        /// </summary>
        private static bool IsAssemblySignatureValid(string assemblyPathName)
        {
            if (!File.Exists(assemblyPathName))
            {
                ModuleManager._Logger.Error("Cannot find assembly " + assemblyPathName);
                return false;
            }

            try
            {
                // The result of the verification provider's signature check is returned as is.
                return VerificationProvider.IsTorritixSigned(assemblyPathName);
            }
            catch (Exception exception)
            {
                ModuleManager._Logger.Debug(exception.Message, exception);
            }

            return false;
        }

        /// <summary>
        /// Adds the path under the key. A new key gets it as primary; an existing key gets it as
        /// non-primary. Registering the same path twice under one key is prevented because Register
        /// reuses loaded paths.
        /// </summary>
        private static void AddModuleInfo<TKey>(
            Dictionary<TKey, OrderedDictionary<string, ModuleInfo>> moduleToInfoMap,
            TKey key,
            string assemblyPathName)
        {
            OrderedDictionary<string, ModuleInfo> moduleInfoMap;
            // Only the creation of a new key produces a primary entry, so each key starts with
            // exactly one primary.
            if (!moduleToInfoMap.TryGetValue(key, out moduleInfoMap))
            {
                moduleToInfoMap.Add(
                    key,
                    new OrderedDictionary<string, ModuleInfo>()
                    {
                        { assemblyPathName, new ModuleInfo(assemblyPathName, isPrimary: true) }
                    });
            }
            else
            {
                // Later assemblies sharing a GUID or name wait here until the primary is removed.
                moduleInfoMap.Add(assemblyPathName, new ModuleInfo(assemblyPathName, isPrimary: false));
            }
        }

        /// <summary>
        /// Removes one path from a key's entries. If none remain, the key is dropped; if the
        /// primary was removed, the first remaining entry is promoted.
        /// </summary>
        private static void RemoveModuleInfo<TKey>(
            Dictionary<TKey, OrderedDictionary<string, ModuleInfo>> moduleToInfoMap,
            TKey key,
            string assemblyPathName)
        {
            OrderedDictionary<string, ModuleInfo> moduleInfoMap;
            if (moduleToInfoMap.TryGetValue(key, out moduleInfoMap))
            {
                moduleInfoMap.Remove(assemblyPathName);
                // An empty key is removed so Request returns null rather than finding an empty
                // set.
                if (!moduleInfoMap.Any())
                {
                    moduleToInfoMap.Remove(key);
                }
                else if (!moduleInfoMap.Any(item => item.Value.IsPrimary))
                {
                    // The entry is removed and re-added because IsPrimary cannot be changed on an
                    // existing ModuleInfo.
                    string nextPathName = moduleInfoMap.First().Value.AssemblyPathName;
                    moduleInfoMap.Remove(nextPathName);
                    moduleInfoMap.Add(nextPathName, new ModuleInfo(nextPathName, isPrimary: true));
                }
            }
        }

        #endregion Private methods
    }
}
