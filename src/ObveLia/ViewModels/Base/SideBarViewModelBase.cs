using System;
using System.Threading;
using Torritix.App.Core.Configuration;
using Torritix.App.Core.ServiceAccessor;
using Torritix.Clarity.MVVM;
using Torritix.GUI.Core.Constants;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update;
using Torritix.Obviria.WindowsManagement;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The side bar of the main window: the system's model and service tag and the times of the last check and the
    /// last installation, from the services (<see cref="Refresh"/>), and whether its links may open their dialogs.
    /// </summary>
    public class SideBarViewModelBase : ViewModel, ISideBarViewModel
    {
        /// <summary>
        /// The module that serves the WindowsManagement contracts.
        /// </summary>
        private const string WINDOWS_MANAGEMENT_MODULE = "WindowsManagement.Principal";

        /// <summary>
        /// The module that serves the update contract.
        /// </summary>
        private const string UPDATE_MODULE = "Update.Principal";

        /// <summary>
        /// Named after this base type, so derived side bars log under the same logger name.
        /// </summary>
        protected readonly ILog _logger = LogManager.GetLogger(typeof(SideBarViewModelBase));

        private string _modelName;
        private string _serviceTag;
        private DateTime _lastCheckForUpdates;
        private DateTime _lastInstallUpdates;
        private SystemType _systemType;
        private bool _isLinksEnabled = true;
        /// <summary>
        /// Null until a derived class sets it; while null, IsAppIdle is read from the update view
        /// model instead.
        /// </summary>
        private bool? _isAppIdle;

        /// <summary>
        /// The system's model name.
        /// </summary>
        public string ModelName
        {
            get { return _modelName; }
            protected set { SetProperty(ref _modelName, value, "ModelName"); }
        }

        /// <summary>
        /// The system's service tag (the BIOS serial number).
        /// </summary>
        public string ServiceTag
        {
            get { return _serviceTag; }
            protected set { SetProperty(ref _serviceTag, value, "ServiceTag"); }
        }

        /// <summary>
        /// When updates were last checked for.
        /// </summary>
        public DateTime LastCheckForUpdates
        {
            get { return _lastCheckForUpdates; }
            protected set { SetProperty(ref _lastCheckForUpdates, value, "LastCheckForUpdates"); }
        }

        /// <summary>
        /// When updates were last installed.
        /// </summary>
        public DateTime LastInstallUpdates
        {
            get { return _lastInstallUpdates; }
            protected set { SetProperty(ref _lastInstallUpdates, value, "LastInstallUpdates"); }
        }

        /// <summary>
        /// The kind of system (its picture in the side bar).
        /// </summary>
        public SystemType SystemType
        {
            get { return _systemType; }
            protected set { SetProperty(ref _systemType, value, "SystemType"); }
        }

        /// <summary>
        /// True if the side bar's links may open their dialogs.
        /// </summary>
        public bool IsLinksEnabled
        {
            get { return _isLinksEnabled; }
            set { SetProperty(ref _isLinksEnabled, value, "IsLinksEnabled"); }
        }

        /// <summary>
        /// True if no update operation runs.
        /// </summary>
        public bool IsAppIdle
        {
            // While nothing has been set, this follows the update view model's
            // IsUpdateOperationInProgress on each read. Once a value is set, that value wins.
            get { return _isAppIdle ?? !App.Current.ViewModelLocator.UpdateViewModel.IsUpdateOperationInProgress; }
            protected set { SetProperty(ref _isAppIdle, value, "IsAppIdle"); }
        }

        /// <summary>
        /// The language ID of the application (for the feedback link).
        /// </summary>
        public int AppLanguageId { get; protected set; }

        /// <summary>
        /// The application's version (for the feedback link).
        /// </summary>
        public string Version { get; protected set; }

        /// <summary>
        /// The system's model (for the feedback link).
        /// </summary>
        public string ModelValue { get; protected set; }

        /// <summary>
        /// The service tag (for the feedback link).
        /// </summary>
        public string Svctag { get; protected set; }

        /// <summary>
        /// The BIOS version (for the feedback link).
        /// </summary>
        public string Bios { get; protected set; }

        /// <summary>
        /// The operating system (for the feedback link).
        /// </summary>
        public string OsInfo { get; protected set; }

        /// <summary>
        /// The UI language (for the feedback link).
        /// </summary>
        public string OsLanguageSetting { get; protected set; }

        /// <summary>
        /// The feedback link (<see cref="RALTARIOCfg.FeedbackURL"/> filled in with the values above).
        /// </summary>
        public string FeedbackLinkUrl { get; protected set; }

        /// <summary>
        /// Reads the system's data from the WindowsManagement service and the last check and installation times from
        /// the update service.
        /// </summary>
        public virtual void Refresh()
        {
            // The system data and the update times are read in separate try blocks, so a failure
            // in one still lets the other fill in. On failure, the affected properties keep their
            // earlier values.
            try
            {
                ComputerSystemModel computerSystem;
                // Each service proxy lives only for its one Get call and is disposed by the using
                // block.
                using (ServiceFactoryPool.Get(WINDOWS_MANAGEMENT_MODULE).Create<IComputerSystem>(out var service))
                {
                    // Only the WMI properties read below are requested: Model for the name, and
                    // PCSystemType/PCSystemTypeEx for ToSystemType.
                    computerSystem = service.Get(new[] { "Model", "PCSystemType", "PCSystemTypeEx" });
                }

                Win32_BIOSModel bios;
                using (ServiceFactoryPool.Get(WINDOWS_MANAGEMENT_MODULE).Create<IWin32_BIOS>(out var service))
                {
                    bios = service.Get(new[] { "SerialNumber", "SMBIOSBIOSVersion" });
                }

                Win32_OperatingSystemModel operatingSystem;
                using (ServiceFactoryPool.Get(WINDOWS_MANAGEMENT_MODULE).Create<IWin32_OperatingSystem>(out var service))
                {
                    operatingSystem = service.Get();
                }

                // A null result from a service leaves these values null instead of throwing;
                // ToSystemType then returns Auto.
                ModelName = ModelValue = computerSystem?.Model;
                ServiceTag = Svctag = bios?.SerialNumber;
                Bios = bios?.SMBIOSBIOSVersion;
                OsInfo = operatingSystem?.Caption;
                SystemType = ToSystemType(computerSystem);
            }
            catch (Exception e)
            {
                _logger.Error("Unable to read the system data from the service", e);
            }

            try
            {
                ApplicationInfo appInfo = App.ApplicationInfo;
                // If the client callback never runs, LastCheckForUpdates is set to
                // DateTime.MinValue.
                DateTime lastCheck = DateTime.MinValue;
                new InstanceHandler(appInfo).ExecuteClient(client => lastCheck = client.GetLastCheck(), false);
                LastCheckForUpdates = lastCheck;

                // This shares the try block with the last-check read, so if ExecuteClient throws,
                // LastInstallUpdates is not read either.
                using (ServiceFactoryPool.Get(UPDATE_MODULE).Create<IUpdate>(out var service))
                {
                    LastInstallUpdates = service.GetLastUpdate(appInfo);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Unable to read the last check and update times from the service", e);
            }

            // These lines run outside both try blocks, so the feedback link is rebuilt on every
            // refresh, using whatever values the reads above left.
            Version = App.ApplicationInfo.Version;
            OsLanguageSetting = Thread.CurrentThread.CurrentUICulture.Name;
            AppLanguageId = Thread.CurrentThread.CurrentUICulture.LCID;
            // The argument order must match placeholders {0}..{6} in FeedbackURL: language ID,
            // version, model, service tag, BIOS, OS, UI language. string.Format writes null
            // arguments as empty text, and a placeholder above {6} throws FormatException.
            FeedbackLinkUrl = string.Format(RALTARIOCfg.FeedbackURL, AppLanguageId, Version, ModelName, ServiceTag, Bios, OsInfo, OsLanguageSetting);
        }

        /// <summary>
        /// Maps the WMI system type (PCSystemTypeEx, else PCSystemType) to the side bar's system type.
        /// </summary>
        private static SystemType ToSystemType(ComputerSystemModel computerSystem)
        {
            if (computerSystem == null)
            {
                return SystemType.Auto;
            }

            // PCSystemTypeEx is used when nonzero; otherwise PCSystemType is used. For example, Ex
            // 0 with PCSystemType 2 gives Laptop, and Ex 8 gives Tablet whatever PCSystemType is.
            switch (computerSystem.PCSystemTypeEx != 0 ? computerSystem.PCSystemTypeEx : computerSystem.PCSystemType)
            {
                case 1:
                case 3:
                    return SystemType.Desktop;
                case 2:
                    return SystemType.Laptop;
                case 4:
                case 5:
                case 7:
                    return SystemType.Server;
                case 6:
                    return SystemType.Embedded;
                case 8:
                    return SystemType.Tablet;
                // Any unlisted value, including 0 in both fields, falls back to Auto.
                default:
                    return SystemType.Auto;
            }
        }
    }
}
