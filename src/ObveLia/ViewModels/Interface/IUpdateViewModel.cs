using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using Torritix.Obviria.Update;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for UpdateViewModel.cs.
    /// </summary>
    public interface IUpdateViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Initializer for netsted view/viewmodel
        /// </summary>
        void Initialize();

        /// <summary>
        /// Advanced Driver Restore is Enabled or Not
        /// </summary>
        bool AdvancedDriverRestoreIsEnabled { get; }
        
        /// <summary>
        /// Gets the progress text.
        /// </summary>
        string ProgressText { get; }

        /// <summary>
        /// Gets/Sets the warning message to display
        /// </summary>
        string WarningMessage { get; set; }

        /// <summary>
        /// returns the Driver Pack items
        /// </summary>
        List<UpdateComponentViewModel> DockList { get; }

        /// <summary>
        /// DriverPack is checked 
        /// </summary>
        bool DockIsChecked { get; }

        /// <summary>
        /// DriverPack is visible
        /// </summary>
        bool DockIsVisible { get; }

        /// <summary>
        /// DriverPack is enabled
        /// </summary>
        bool DockIsEnabled { get; }

        /// <summary>
        /// Returns true if reboot has to be set to auto or false
        /// </summary>
        bool AutoRestart { get; }

        /// <summary>
        /// DriverPack selected message
        /// </summary>
        String DockSelectedMessage { get; }

        /// <summary>
        /// messages nested UC can call to display messages to the user
        /// </summary>
        String AuxilaryScanMessages { get; }

        /// <summary>
        /// Gets/Set the prerequisite message.
        /// </summary>
        String PrerequisiteMessage { get; }

        /// <summary>
        /// Gets or sets the power adapter message.
        /// </summary>
        String PowerAdapterMessage { get; }

        /// <summary>
        /// Gets or sets the peripheral connection message.
        /// </summary>
        String PeripheralConnectionMessage { get; }

        /// <summary>
        /// Gets or sets the self-update found message.
        /// </summary>
        String SelfUpdateFoundInfoMessage { get; }

        /// <summary>
        /// Gets the self-update pending warning message.
        /// </summary>
        String SelfUpdatePendingWarningMessage { get; }

        /// <summary>
        /// Is the AC Adapter plugged in to the system
        /// </summary>
        bool IsSystemPowerAdapterConnected { get; }

        /// <summary>
        /// Update Availables
        /// </summary>
        List<UpdateComponentViewModel> AvailableUpdates { get; }

        /// <summary>
        /// Gets a value indicating whether the progress bar is 
        /// indeterminate or not.
        /// </summary>
        bool ProgressIsIndeterminate { get; }

        /// <summary>
        /// Progress minimum
        /// </summary>
        double ProgressMinimum { get; }

        /// <summary>
        /// Progress maximum
        /// </summary>
        double ProgressMaximum { get; }

        /// <summary>
        /// Progress value
        /// </summary>
        double ProgressValue { get; }

        /// <summary>
        /// Critical updates group is visible
        /// </summary>
        bool CriticalIsVisible { get; }

        /// <summary>
        /// Critical selected/not
        /// </summary>
        bool CriticalIsChecked { get; }

        /// <summary>
        /// Critical updates group is enabled
        /// </summary>
        bool CriticalIsEnabled { get; }

        /// <summary>
        /// Returns list of critical updates
        /// </summary>
        List<UpdateComponentViewModel> CriticalList { get; }

        /// <summary>
        /// Security updates group is visible
        /// </summary>
        bool SecurityIsVisible { get; }

        /// <summary>
        /// Security updates group is selected/not
        /// </summary>
        bool SecurityIsChecked { get; }

        /// <summary>
        /// Security updates group is enabled
        /// </summary>
        bool SecurityIsEnabled { get; }

        /// <summary>
        /// Returns list of security updates
        /// </summary>
        List<UpdateComponentViewModel> SecurityList { get; }

        /// <summary>
        /// Recommended updates group is visible
        /// </summary>
        bool RecommendedIsVisible { get; }

        /// <summary>
        /// Recommended updates group is selected/not
        /// </summary>
        bool RecommendedIsChecked { get; }

        /// <summary>
        /// Recommended updates group is enabled
        /// </summary>
        bool RecommendedIsEnabled { get; }

        /// <summary>
        /// Returns list of recommended updates
        /// </summary>
        List<UpdateComponentViewModel> RecommendedList { get; }

        /// <summary>
        /// Optional updates group is visible
        /// </summary>
        bool OptionalIsVisible { get; }

        /// <summary>
        /// Optional updates group is enabled
        /// </summary>
        bool OptionalIsEnabled { get; }

        /// <summary>
        /// Auto restart flag for user message
        /// </summary>
        string AutoRestartMessage { get; }

        /// <summary>
        /// Optional updates group is selected/not
        /// </summary>
        bool OptionalIsChecked { get; }

        /// <summary>
        /// Update result to be returned after the applying the updates
        /// </summary>
        UpdateResult UpdateResult { get; set; }

        /// <summary>
        /// Returns the value of the progress string
        /// </summary>
        String InstallingStatus { get; }

        /// <summary>
        /// Current state of the system inventory
        /// </summary>
        GUIUpdateProcessState State { get; set; }

        /// <summary>
        /// Current update trigger mode
        /// </summary>
        ActivityState Activity { get; set; }

        /// <summary>
        /// Returns list of optional updates
        /// </summary>
        List<UpdateComponentViewModel> OptionalList { get; }

        /// <summary>
        /// Does a check for updates for all software based on an applied filter
        /// </summary>
        ICommand CheckForUpdatesCommand { get; }

        /// <summary>
        /// atrigger advanced driver restore command
        /// </summary>
        ICommand AdvancedDriverRestoreCommand { get; }

        /// <summary>
        /// command to cancel the downloading of the advanced restore library.
        /// </summary>
        ICommand CancelRestoreCommand { get; }

        /// <summary>
        /// command to retry/abort the downloading of the advanced drivers cab
        /// </summary>
        ICommand RetryDownloadLibraryCommand { get; }

        /// <summary>
        /// downloads and install updates command
        /// </summary>
        ICommand DownloadAndInstallCommand { get; }

        /// <summary>
        /// Cancel command
        /// </summary>
        ICommand CancelMaintenanceCommand { get; }

        /// <summary>
        /// Gets the bios reboot warning message that is associated with SuspendBitlocker flag.
        /// </summary>
        String BIOSRebootWarning { get; }

        /// <summary>
        /// triggers customize settings command
        /// </summary>
        ICommand CustomizeCommand { get; }

        /// <summary>
        /// closed the customize command
        /// </summary>
        ICommand CustomizeCloseCommand { get; }

        /// <summary>
        /// DriverPack checked and visible
        /// </summary>
        bool DockCheckedAndVisible { get; }

        /// <summary>
        /// Does a check for updates for all software based on an applied filter
        /// </summary>
        /// <param name="availableUpdates">The updates found</param>
        void DetermineUpdates_Complete(List<ComponentInfo> availableUpdates, bool modelSupported = true, string report = null);

        /// <summary>
        /// Maps the ComponentInfo list
        /// </summary>
        /// <param name="updateComponentList">The update packages to map</param>
        List<ComponentInfo> MapComponentInfoList(List<TorritixUpdatePackageInfo> updateComponentList);

        /// <summary>
        /// returns the list of updates from service
        /// </summary>
        List<TorritixUpdatePackageInfo> UpdatesFromService { get; set; }

        /// <summary>
        /// Returns the filter criteria to apply on a update group view/def
        /// </summary>
        Expression<Predicate<SoftwareComponentFilter>> GetFilterCriteria();

        /// <summary>
        /// Restarts the system
        /// </summary>
        ICommand SystemRestartCommand { get; }

        /// <summary>
        /// Update operation flag is set or reset
        /// </summary>
        bool IsUpdateOperationInProgress { get; }

        /// <summary>
        /// Refresh the view
        /// </summary>
        void RefreshViewOnSettingsChanges();

        /// <summary>
        /// Visibility of Mandatory filter message
        /// </summary>
        bool MandatoryFilterTextIsVisible { get; set; }

        /// <summary>
        /// Exits RALTARIO if its blocked. DOES NOT CANCEL THE OPERATION.
        /// </summary>
        void DoExitBlocking();
    }
}
