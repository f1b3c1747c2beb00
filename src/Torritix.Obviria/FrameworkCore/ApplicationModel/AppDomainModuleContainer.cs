using System;
using System.IO;
using System.Reflection;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// Loads a module into its own application domain through an embedded container
    /// (<typeparamref name="TContainer"/>) created in that domain, and unloads the domain with the module.
    /// </summary>
    /// <typeparam name="TContainer">The embedded container type, created in the module's domain.</typeparam>
    public abstract class AppDomainModuleContainer<TContainer> : MarshalByRefObject
        where TContainer : MarshalByRefObject, IEmbeddedModuleContainer
    {
        private readonly object _Sync = new object();
        private AppDomain _AppDomain;

        #region Public properties

        /// <summary>The embedded container in the module's domain (a remoting proxy); null before a load.</summary>
        public TContainer Container { get; private set; }

        /// <summary>The full path of the module file.</summary>
        public string ModulePathName { get; private set; }

        /// <summary>The name of the module (the simple name of its assembly).</summary>
        public string ModuleName { get; private set; }

        /// <summary>The module's GUID, from its <c>[assembly: Guid]</c>.</summary>
        public Guid ModuleGuid { get; private set; }

        /// <summary>The friendly name of the module's application domain.</summary>
        public string AppDomainName { get; private set; }

        #endregion Public properties

        #region Public methods

        /// <summary>The container lives as long as the host that created it holds it.</summary>
        public override object InitializeLifetimeService() => null;

        /// <summary>
        /// Creates the module's application domain, runs <see cref="GetAppDomainInitializeDelegates"/> in it, creates
        /// the embedded container there and loads the module through it.
        /// </summary>
        /// <param name="modulePathName">The module file.</param>
        /// <returns>True when the module is loaded; on failure the domain is unloaded again.</returns>
        public bool Load(string modulePathName)
        {
            lock (this._Sync)
            {
                if (this._AppDomain != null)
                {
                    throw new InvalidOperationException("Unload must be called before next Load");
                }

                this.ModulePathName = Path.GetFullPath(modulePathName);

                try
                {
                    this.ModuleName = AssemblyName.GetAssemblyName(this.ModulePathName).Name;
                    this.AppDomainName = this.ModuleName + " (" + Guid.NewGuid().ToString("N") + ")";

                    AppDomainSetup setup = new AppDomainSetup()
                    {
                        ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase,
                        ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile,
                        ApplicationName = this.ModuleName,
                    };

                    this._AppDomain = AppDomain.CreateDomain(this.AppDomainName, null, setup);
                    this._AppDomain.UnhandledException += this.AppDomain_UnhandledException;

                    foreach (CrossAppDomainDelegate initialize in this.GetAppDomainInitializeDelegates() ?? new CrossAppDomainDelegate[0])
                    {
                        this._AppDomain.DoCallBack(initialize);
                    }

                    Type containerType = typeof(TContainer);
                    TContainer container = (TContainer)this._AppDomain.CreateInstanceAndUnwrap(
                        containerType.Assembly.FullName, containerType.FullName);

                    if (container.Load(this.ModulePathName))
                    {
                        this.Container = container;
                        this.ModuleGuid = container.ModuleGuid;
                        this.OnLoaded();
                        return true;
                    }

                    this.Container = container;
                    this.UnloadCore(ModuleUnloadReason.Stop);
                }
                catch (Exception exception)
                {
                    this.OnLoadException(exception);
                    this.UnloadCore(ModuleUnloadReason.Stop);
                }

                return false;
            }
        }

        /// <summary>Unloads the module through the embedded container, then unloads its application domain.</summary>
        /// <param name="unloadReason">Why the module is unloaded.</param>
        public void Unload(ModuleUnloadReason unloadReason)
        {
            lock (this._Sync)
            {
                this.UnloadCore(unloadReason);
            }
        }

        #endregion Public methods

        #region Protected methods

        /// <summary>The delegates run in the new application domain before the container is created.</summary>
        protected abstract CrossAppDomainDelegate[] GetAppDomainInitializeDelegates();

        /// <summary>Called once the module is loaded.</summary>
        protected virtual void OnLoaded()
        {
        }

        /// <summary>Called when the load fails with an exception.</summary>
        protected virtual void OnLoadException(Exception exception)
        {
        }

        /// <summary>Called for an unhandled exception of the module's application domain.</summary>
        protected virtual void OnUnhandledException(Exception exception)
        {
        }

        /// <summary>Called when the embedded container fails to unload the module.</summary>
        protected virtual void OnContainerUnloadException(Exception exception)
        {
        }

        /// <summary>Called when the module's application domain fails to unload.</summary>
        protected virtual void OnAppDomainUnloadException(Exception exception)
        {
        }

        #endregion Protected methods

        #region Private methods

        private void UnloadCore(ModuleUnloadReason unloadReason)
        {
            TContainer container = this.Container;
            this.Container = null;
            if (container != null)
            {
                try
                {
                    container.Unload(unloadReason);
                }
                catch (Exception exception)
                {
                    this.OnContainerUnloadException(exception);
                }
            }

            AppDomain appDomain = this._AppDomain;
            this._AppDomain = null;
            if (appDomain != null)
            {
                try
                {
                    appDomain.UnhandledException -= this.AppDomain_UnhandledException;
                    AppDomain.Unload(appDomain);
                }
                catch (Exception exception)
                {
                    this.OnAppDomainUnloadException(exception);
                }
            }
        }

        private void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception exception)
            {
                this.OnUnhandledException(exception);
            }
        }

        #endregion Private methods
    }
}
