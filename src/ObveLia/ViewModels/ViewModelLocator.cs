/*
 * Central lookup for view models, built around a Unity container. The constructor chooses either
 * the Mock or the Concrete namespace, scans the assembly for classes there that implement
 * IViewModel, and registers each one under the single interface it implements that itself extends
 * IViewModel. Each property resolves its interface on first access and caches the result in its
 * field, so later reads return the same instance for the lifetime of the locator. If no class in
 * the chosen namespace is registered for an interface, Unity cannot build that interface and
 * resolution fails when the property is first read.
 */
using System;
using System.Linq;
using System.Reflection;
using Torritix.App.Core.Configuration;
using Torritix.RALTARIO.ViewModels.Concrete;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.GUI.Core.Windows;
using Unity;

namespace Torritix.RALTARIO.ViewModels
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public sealed class ViewModelLocator
    {
        /// <summary>
        /// The locator creates this container in its constructor and uses it for all registrations
        /// and resolutions.
        /// </summary>
        private readonly UnityContainer _Container;
        /// <summary>
        /// These backing fields act as per-interface caches. Each one stays null until its property
        /// is first read.
        /// </summary>
        private ISideBarViewModel _SideBarViewModel;
        private IActivityLogViewModel _ActivityLogViewModel;
        private IMainViewModel _MainViewModel;
        private ISystemDetailsViewModel _SystemDetailsViewModel;
        private IUpdateHistoryViewModel _UpdateHistoryViewModel;
        private IUpdateViewModel _UpdateViewModel;
        private ISettingsViewModel _SettingsViewModel;
        private IToastResultViewModel _ToastResultViewModel;
        private IAdvancedDriverRestoreSettingsViewModel _AdvancedDriverRestoreSettingsViewModel;
        private IDownloadLocationSettingsViewModel _DownloadLocationSettingsViewModel;
        private ISourceLocationSettingsViewModel _SourceLocationSettingsViewModel;
        private ISetupViewModel _SetupViewModel;
        private IUpdateFilterTabViewModel _FilterSettingsViewModel;
        private IProxySettingsViewModel _ProxySettingsViewModel;
        private IScheduleTabViewModel _scheduleTabViewModel;
        private IImportExportTabViewModel _importExportTabViewModel;
        private IBIOSSettingsViewModel _biosSettingsViewModel;
        private IThirdPartyLicensesTabViewModel _thirdPartyLicensesViewModel;
        private IUserConsentViewModel _userConsentViewModel;

        public ViewModelLocator( )
        {
            _Container = new UnityContainer( );

            // The locator's own namespace is the root. For example, Torritix.RALTARIO.ViewModels
            // plus ".Mock" gives the namespace that holds the mock classes.
            var locatorNamespace = GetType( ).Namespace;                                               //namespace is different for mock and concrete class, so using variables           
            // Mock classes are used when either designer mode or the mock configuration flag is
            // true. The namespace must match exactly, so classes in deeper namespaces are not
            // picked up.
            var viewModelNamespace = DesignerMode.IsEnabled || RALTARIOCfg.UseMockViewModel ? locatorNamespace + ".Mock" : locatorNamespace + ".Concrete";     //use mock viewmodel class in order to be able to display the main trunk as well as useMockViewModel flag is true

            // ImplementedInterfaces includes inherited interfaces, so a class qualifies whether it
            // implements IViewModel directly or through a derived interface.
            var types = from item in GetType( ).GetTypeInfo( ).Assembly.DefinedTypes where item.Namespace == viewModelNamespace && item.IsClass && item.ImplementedInterfaces.Any( subItem => subItem == typeof( IViewModel ) ) select item;
            // Single requires exactly one of a class's interfaces to extend IViewModel. If a class
            // has none or several, Single throws and the constructor fails. IViewModel itself does
            // not count, because it does not list itself. RegisterType uses Unity's default
            // transient lifetime, so instance reuse comes only from the property caches below. If
            // two classes map to the same interface, the later registration replaces the earlier
            // one.
            foreach ( var item in from item in (from subItem in types.Select( item => new { InterfaceType = item.ImplementedInterfaces.Single( subItem => subItem.GetTypeInfo( ).ImplementedInterfaces.Any( subSubItem => subSubItem == typeof( IViewModel ) ) ), ClassType = item.AsType( ) }) select subItem) select item ) _Container.RegisterType( item.InterfaceType, item.ClassType ); ;
        }

        /// <summary>
        /// Gets the SideBarViewModel.
        /// </summary>
        public ISideBarViewModel SideBarViewModel
        {
            get
            {
                // On the first read, the interface is resolved and stored. Every later read
                // returns the stored instance.
                return _SideBarViewModel ?? (_SideBarViewModel = _Container.Resolve<ISideBarViewModel>( ));
            }
        }

        /// <summary>
        /// Gets the ActivityLogViewModel.
        /// </summary>
        public IActivityLogViewModel ActivityLogViewModel
        {
            get
            {
                // The mock activity log reaches MainViewModel through this locator when an export
                // fails.
                return _ActivityLogViewModel ?? (_ActivityLogViewModel = _Container.Resolve<IActivityLogViewModel>());
            }
        }

        /// <summary>
        /// Gets the MainViewModel.
        /// </summary>
        public IMainViewModel MainViewModel
        {
            get
            {
                // Because this instance is cached, error reports from other view models all go to
                // one main view model, which is created here if nothing has read it yet.
                return _MainViewModel ?? (_MainViewModel = _Container.Resolve<IMainViewModel>());
            }
        }

        /// <summary>
        /// Gets the SystemDetailsViewModel.
        /// </summary>
        public ISystemDetailsViewModel SystemDetailsViewModel
        {
            get
            {
                return _SystemDetailsViewModel ?? (_SystemDetailsViewModel = _Container.Resolve<ISystemDetailsViewModel>( ));
            }
        }

        /// <summary>
        /// Gets the UpdateHistoryViewModel.
        /// </summary>
        public IUpdateHistoryViewModel UpdateHistoryViewModel
        {
            get
            {
                return _UpdateHistoryViewModel ?? (_UpdateHistoryViewModel = _Container.Resolve<IUpdateHistoryViewModel>());
            }
        }

        /// <summary>
        /// Gets the UpdateViewModel.
        /// </summary>
        public IUpdateViewModel UpdateViewModel
        {
            get
            {
                return _UpdateViewModel ?? (_UpdateViewModel = _Container.Resolve<IUpdateViewModel>());
            }
        }

        /// <summary>
        /// Gets the SettingsViewModel.
        /// </summary>
        public ISettingsViewModel SettingsViewModel
        {
            get
            {
                return _SettingsViewModel ?? (_SettingsViewModel = _Container.Resolve<ISettingsViewModel>());
            }
        }

        /// <summary>
        /// Gets the ToastResultViewModel.
        /// </summary>
        public IToastResultViewModel ToastResultViewModel
        {
            get
            {
                return _ToastResultViewModel ?? (_ToastResultViewModel = _Container.Resolve<IToastResultViewModel>( ));
            }
        }

        /// <summary>
        /// Gets the AdvancedDriverRestoreSettingsViewModel.
        /// </summary>
        public IAdvancedDriverRestoreSettingsViewModel AdvancedDriverRestoreSettingsViewModel
        {
            get
            {
                return _AdvancedDriverRestoreSettingsViewModel ?? (_AdvancedDriverRestoreSettingsViewModel = _Container.Resolve<IAdvancedDriverRestoreSettingsViewModel>());
            }
        }

        /// <summary>
        /// Gets the DownloadLocationSettingsViewModel.
        /// </summary>
        public IDownloadLocationSettingsViewModel DownloadLocationSettingsViewModel
        {
            get
            {
                return _DownloadLocationSettingsViewModel ?? (_DownloadLocationSettingsViewModel = _Container.Resolve<IDownloadLocationSettingsViewModel>());
            }
        }

        /// <summary>
        /// Gets the SourceLocationSettingsViewModel.
        /// </summary>
        public ISourceLocationSettingsViewModel SourceLocationSettingsViewModel
        {
            get
            {
                return _SourceLocationSettingsViewModel ?? (_SourceLocationSettingsViewModel = _Container.Resolve<ISourceLocationSettingsViewModel>());
            }
        }

        /// <summary>
        /// Gets the SetupViewModel.
        /// </summary>
        public ISetupViewModel SetupViewModel
        {
            get
            {
                return _SetupViewModel ?? (_SetupViewModel = _Container.Resolve<ISetupViewModel>());
            }
        }
        /// <summary>
        /// The property name differs from its interface name, so bindings must use
        /// FilterSettingsViewModel even though it resolves IUpdateFilterTabViewModel.
        /// </summary>
        public IUpdateFilterTabViewModel FilterSettingsViewModel
        {
            get
            {
                return _FilterSettingsViewModel ?? (_FilterSettingsViewModel = _Container.Resolve<IUpdateFilterTabViewModel>());
            }
        }

        /// <summary>
        /// Gets the ProxySettingsViewModel.
        /// </summary>
        public IProxySettingsViewModel ProxySettingsViewModel
        {
            get
            {
                return _ProxySettingsViewModel ?? (_ProxySettingsViewModel = _Container.Resolve<IProxySettingsViewModel>());
            }
        }
        
        public IScheduleTabViewModel ScheduleTabViewModel
        {
            get
            {
                // This follows the same lazy resolve-and-cache pattern, using the camel-case
                // backing field.
                return _scheduleTabViewModel ?? (_scheduleTabViewModel = _Container.Resolve<IScheduleTabViewModel>());
            }
        }
        
        public IImportExportTabViewModel ImportExportTabViewModel
        {
            get
            {
                return _importExportTabViewModel ?? (_importExportTabViewModel = _Container.Resolve<IImportExportTabViewModel>());
            }
        }

        public IBIOSSettingsViewModel BIOSSettingsViewModel
        {
            get
            {
                // The BIOS tab view model is resolved once and then shared by every binding that
                // reads this property.
                return _biosSettingsViewModel ?? (_biosSettingsViewModel = _Container.Resolve<IBIOSSettingsViewModel>());
            }
        }
        
        public IThirdPartyLicensesTabViewModel ThirdPartyLicensesTabViewModel
        {
            get
            {
                // The property name includes Tab, but its backing field is named
                // _thirdPartyLicensesViewModel.
                return _thirdPartyLicensesViewModel ?? (_thirdPartyLicensesViewModel = _Container.Resolve<IThirdPartyLicensesTabViewModel>());
            }
        }

        public IUserConsentViewModel UserConsentViewModel
        {
            get
            {
                // User consent follows the same rule: the instance is resolved on first read and
                // shared after that.
                return _userConsentViewModel ?? (_userConsentViewModel = _Container.Resolve<IUserConsentViewModel>());
            }
        }    
    }
}
