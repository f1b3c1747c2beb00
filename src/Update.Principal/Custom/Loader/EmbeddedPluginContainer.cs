/*
 * Loads an update plugin assembly from a file path and exposes its single IUpdatePlugin
 * implementation through a marshal-by-reference container. Load must succeed before the identity
 * properties or any async method are used, and Unload must be called before the next Load. Each
 * async method hands the plugin's work to MarshalTask.CallActualAsync along with the caller's task
 * and cancellation bridges.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Logger;


namespace Torritix.Obviria.Update.Custom.Loader
{
    public sealed class EmbeddedPluginContainer : CustomLifetimeMarshalByRefObject, IEmbeddedModuleContainer
    {
        public string ModulePathName { get; private set; }

        public Guid ModuleGuid { get; private set; }

        /// <summary>
        /// Reads through to the loaded plugin, so this fails if no Load has succeeded, as _Plugin
        /// is then null.
        /// </summary>
        public Guid UniqueID
        {
            get { return (_Plugin.UniqueID); }
        }

        public string DisplayName
        {
            get { return (_Plugin.DisplayName); }
        }



        /// <summary>
        /// Returns true only when the assembly carries a GuidAttribute and exactly one qualifying
        /// class was found and created. Any exception, including the duplicate-implementation error
        /// thrown below, is logged and turned into false rather than escaping.
        /// </summary>
        public bool Load(string modulePathName)
        {
            if (_Loaded)
            {
                throw new InvalidOperationException("Unload must be called before next Load");
            }

            // This is set before the try, so even a failed Load leaves the container marked
            // loaded; Unload is still required before retrying.
            _Loaded = true;

            try
            {
                _Plugin = null;
                ModulePathName = modulePathName;

                var assembly = Assembly.LoadFrom(modulePathName);

                // Without this attribute the method returns false with no error, and ModuleGuid
                // keeps its earlier value.
                GuidAttribute guidAttr = (GuidAttribute)assembly.GetCustomAttribute(typeof(GuidAttribute));

                if (guidAttr != null)
                {
                    ModuleGuid = Guid.Parse(guidAttr.Value);

                    IUpdatePlugin plugin = null;

                    // Only top-level, concrete classes are considered; nested and abstract types
                    // are skipped even if they implement the interface.
                    foreach (var candidateType in assembly.GetTypes().Where(item => (item.DeclaringType == null && item.IsClass && !item.IsAbstract)))
                    {
                        if (candidateType.GetInterfaces().Any(item => (item == typeof(IUpdatePlugin))))
                        {
                            if (plugin == null)
                            {
                                // Activator.CreateInstance needs a public parameterless
                                // constructor, and a failure here is caught and logged like the
                                // rest of Load.
                                plugin = (IUpdatePlugin)Activator.CreateInstance(candidateType);
                            }
                            else
                            {
                                throw new InvalidOperationException("Plugin module must have single IUpdatePlugin implementation");
                            }
                        }
                    }

                    // Assigned only after the whole scan, so finding a second implementation
                    // leaves _Plugin null instead of keeping the first one.
                    _Plugin = plugin;
                }

                return (_Plugin != null);
            }
            catch (Exception exc)
            {
                _Logger.Error($"EmbeddedPluginContainer::Load Error for '{modulePathName}'", exc);
            }

            return (false);
        }

        /// <summary>
        /// ScheduleForRelease sits in finally so it runs even if clearing the flag throws. _Plugin
        /// is not cleared here; the next Load resets it.
        /// </summary>
        public void Unload(ModuleUnloadReason unloadReason)
        {
            try
            {
                _Loaded = false;
            }
            finally
            {
                ScheduleForRelease();
            }
        }

        /// <summary>
        /// The host is wrapped in a new UpdatePluginContextProxy before the plugin sees it, so
        /// events reach the plugin through that proxy.
        /// </summary>
        public void InitializeAsync(TaskBridge<bool> taskBridge, IUpdatePluginContext host,
                                    CancellationTokenBridge cancellationTokenBridge)
        {
            MarshalTask.CallActualAsync(taskBridge, cancellationTokenBridge,
                cancellationToken => _Plugin.InitializeAsync(new UpdatePluginContextProxy(host), cancellationToken));
        }

        public void GetManifestInfoAsync(TaskBridge<RequestInfo> taskBridge, IProgress<RequestProgressInfo> progress,
                                         CancellationTokenBridge cancellationTokenBridge)
        {
            MarshalTask.CallActualAsync(taskBridge, cancellationTokenBridge,
                cancellationToken => _Plugin.GetManifestInfoAsync(progress, cancellationToken));
        }

        public void GetFileInfoAsync(TaskBridge<RequestInfo> taskBridge, ResponseInfo manifestInfo,
                                     IProgress<RequestProgressInfo> progress, CancellationTokenBridge cancellationTokenBridge)
        {
            MarshalTask.CallActualAsync(taskBridge, cancellationTokenBridge,
                cancellationToken => _Plugin.GetFileInfoAsync(manifestInfo, progress, cancellationToken));
        }

        public void UpdateAsync(TaskBridge<UpdateInfo> taskBridge, ResponseInfo fileInfo, IProgress<UpdateProgressInfo> progress, CancellationTokenBridge cancellationTokenBridge)
        {
            MarshalTask.CallActualAsync(taskBridge, cancellationTokenBridge,
                cancellationToken => _Plugin.UpdateAsync(fileInfo, progress, cancellationToken));
        }

        public void CleanupAsync(TaskBridge taskBridge, CancellationTokenBridge cancellationTokenBridge)
        {
            MarshalTask.CallActualAsync(taskBridge, cancellationTokenBridge,
                cancellationToken => _Plugin.CleanupAsync(cancellationToken));
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(EmbeddedPluginContainer));

        private IUpdatePlugin _Plugin;

        private bool _Loaded = false;
    }
}
