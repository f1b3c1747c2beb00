using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Torritix.App.Core.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UpdateClient;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// Row view model for one update component. Per-row state is Info plus the visible, enabled and
    /// selected flags. Power adapter, BitLocker and dock selection are static values shared by
    /// every row. The page view model pushes them in before rows are read, so a row only sees the
    /// last value pushed.
    /// </summary>
    public class UpdateComponentViewModel : ViewModel
    {
        #region static properties

        /// <summary>
        /// Determines whether to show the items that the user has hidden
        /// </summary>
        public static bool ShowHidden { get; set; }

        #endregion

        #region protected properties

        /// <summary>
        /// Indicates whether the component row is visible or not
        /// </summary>
        private bool _isVisible = true;

        /// <summary>
        /// Indicates whether the component is to be updated or not
        /// </summary>
        private bool _isUpdateEnabled = true;

        /// <summary>
        /// Indicates whether the component is selected or not
        /// </summary>
        private bool _isSelected = false;

        #endregion

        #region public properties

        /// <summary>
        /// This indicates component has dependency
        /// </summary>
        public bool HasDependency
        {
            get
            {
                // Info is never null here, because the constructor throws on null.
                return Info.HasDependency;
            }
        }

        /// <summary>
        /// This indicates component is in dependency list
        /// </summary>
        public bool IsDependency
        {
            get
            {
                return Info.IsDependency;
            }
        }

        /// <summary>
        /// Denotes whether the power adapter is connected
        /// </summary>
        static private bool _isPowerAdapterConnected;

        /// <summary>
        /// Shared Value that defines if Power Adapter is Connceted or not.
        /// </summary>
        public static bool IsPowerAdapterConnected
        {
            get
            {
                return _isPowerAdapterConnected;
            }
            set
            {
                _isPowerAdapterConnected = value;
            }
        }

        /// <summary>
        /// Denotes whether this component needs bit locker suspension prior to update operation or not.
        /// </summary>
        public bool AffectsBitLocker
        {
            get
            {
                // Only BIOS updates count as affecting BitLocker. Every BitLocker-related flag
                // below is false for other types.
                return Info.UpdateType == ComponentUpdateType.BIOS;
            }
        }

        /// <summary>
        /// Denotes whether this component update operation is blocked because another update operation is in progress.
        /// </summary>
        public bool IsBlockedDueToBitLockerOperationInProgress
        {
            get
            {
                // Blocks only while a BitLocker operation is running. The two suspension flags
                // below both require the opposite, so at most one of the three can be true.
                return AffectsBitLocker && IsBitLockerOperationInProgress;
            }
        }

        /// <summary>
        /// Denotes whether this component update operation requires BitLocker suspension and it is not automated or BitLocker is not enabled
        /// </summary>
        public bool IsBitLockerSuspensionRequired
        {
            get
            {
                // Blocks when BitLocker is on and automatic suspension is off. With automatic
                // suspension on, the same component moves to IsBitLockerToBeAutomaticallySuspended
                // instead, so these two are never both true.
                return AffectsBitLocker && !IsBitLockerOperationInProgress && IsBitLockerEnabled && !IsAutomaticallySuspendBitLockerEnabled;
            }
        }

        /// <summary>
        /// Denotes whether this component update operation requires BitLocker suspension and it is automated, it is not automated by prior component.
        /// </summary>
        public bool IsBitLockerToBeAutomaticallySuspended
        {
            get
            {
                return AffectsBitLocker && !IsBitLockerOperationInProgress && IsBitLockerEnabled && IsAutomaticallySuspendBitLockerEnabled;
            }
        }

        /// <summary>
        /// This indicates component is Prioritized
        /// </summary>
        public bool IsPrerequisite
        {
            get
            {
                // Any non-null PrerequisiteFor marks the row as a prerequisite, even an empty one.
                return Info.PrerequisiteFor != null;
            }
        }

        /// <summary>
        /// Component information
        /// </summary>
        public ComponentInfo Info
        {
            get;
            private set;
        }

        /// <summary>
        /// Shared Value that indicates the Dock is selected in Component List.
        /// </summary>
        public static bool IsDockSelected
        {
            get;
            set;
        }

        /// <summary>
        /// Flag indicate the whether the component row is visible.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        /// <summary>
        /// Flag indicate the whether the component row is Enable Or Disable.
        /// </summary>
        public bool IsUpdateEnabled
        {
            get
            {
                // With dock selected, a dock row that passes the install checks reads as disabled,
                // so it cannot be unticked on its own. Otherwise the row is enabled only when
                // install is allowed and the stored flag is set. Example: dock selected, dock row,
                // power and BitLocker fine: false whatever _isUpdateEnabled holds.
                if (IsDockSelected && Info.IsDockUpdate && IsInstallAllowedDockUpdates)
                {
                    return false;
                }
                else
                {
                    return IsInstallAllowed && _isUpdateEnabled;
                }
            }
            set
            {
                // The stored flag is used only by the non-dock branch of the getter. Setting it
                // raises no change for IsSelected or EnableToolTip, which both depend on it.
                SetProperty(ref _isUpdateEnabled, value); }
        }

        /// <summary>
        /// Flag indicate the whether the tooltip of the component row is enabled.
        /// </summary>
        public bool EnableToolTip
        {
            get
            {
                // With dock unselected, IsUpdateEnabled reduces to IsInstallAllowed &&
                // _isUpdateEnabled. The tooltip therefore shows only for an installable dock row
                // whose stored enabled flag is false.
                if (!IsDockSelected && Info.IsDockUpdate && !IsUpdateEnabled && IsInstallAllowedDockUpdates)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Denotes whether update is blocked because of Battery or BItlocker or power adapter needed.
        /// </summary>
        public bool IsInstallAllowed
        {
            // IsInstallAllowed and IsInstallAllowedDockUpdates test the same three conditions, so
            // they always return the same value.
            get
            {
                //True if all the conditions = false
                bool Result = true;

                // if any of condition is true then this operation in blocked.
                if (IsPowerAdapterConnectionRequired || IsBlockedDueToBitLockerOperationInProgress || IsBitLockerSuspensionRequired)
                {
                    Result = false;
                }

                return Result;
            }
        }

        /// <summary>
        /// Flag to check whether the component is selected or not.
        /// </summary>
        public bool IsSelected
        {
            // Reading this getter can write the shared IsDockSelected. A dock row whose install is
            // blocked clears dock selection for every row, and the checks below then run as if
            // dock were never selected.
            get
            {
                // IF Dock IS Selected Component is already selected and its DOCK and Install blocked by again and again.
                if (IsDockSelected && Info.IsDockUpdate)
                {
                    if (!IsInstallAllowedDockUpdates)
                    {
                        IsDockSelected = false;
                    }
                    else
                    {
                        return _isSelected;
                    }
                }

                // IF Component needed DOCK and Dock is not selected then uncheck the Checkbox of other components.
                if (!IsDockSelected && Info.IsDockUpdate && !IsUpdateEnabled)
                {
                    // A disabled dock row with dock unselected always reads as unselected,
                    // whatever the stored flag holds.
                    return false;
                }

                // If install blocked due to battery or AC or BitLocker.
                if (!IsInstallAllowed)
                {
                    // Blocked rows read as unselected, but _isSelected keeps its value, so the row
                    // reads as selected again once the block clears.
                    return false;
                }

                return _isSelected;
            }
            set
            {
                // Stores the value as requested. The getter applies the rules above, so the value
                // read back can differ from the value set.
                SetProperty(ref _isSelected, value);
            }
        }

        /// <summary>
        /// This indicates whether user should install the dock or not.
        /// </summary>
        public bool IsInstallAllowedDockUpdates
        {
            get
            {
                //True if all the conditions = false
                bool Result = true;

                // if any of condition is true then this operation in blocked.
                if (IsPowerAdapterConnectionRequired || IsBlockedDueToBitLockerOperationInProgress || IsBitLockerSuspensionRequired)
                {
                    Result = false;
                }

                return Result;
            }
        }

        /// <summary>
        /// Dnotes whether this component update requires PowerAdapter.
        /// </summary>
        public bool RequiresPowerAdapter
        {
            get
            {
                // BIOS and firmware updates need AC power. All other types ignore the power
                // adapter state.
                return (Info.UpdateType == ComponentUpdateType.BIOS ||
                        Info.UpdateType == ComponentUpdateType.Firmware);
            }
        }

        /// <summary>
        /// Flag to check whether BitLocker Operation is in Progress or not.
        /// </summary>
        public static Boolean IsBitLockerOperationInProgress
        {
            get
            {
                return _isBitLockerOperationInProgress;
            }
            set
            {
                _isBitLockerOperationInProgress = value;
            }
        }

        /// <summary>
        /// Flag to check whether BitLocker is enabled or not.
        /// </summary>
        public static Boolean IsBitLockerEnabled
        {
            get
            {
                return _isBitLockerEnabled;
            }
            set
            {
                _isBitLockerEnabled = value;
            }
        }

        /// <summary>
        /// Flag to check whether automatically suspending BitLocker is enabled or not.
        /// </summary>
        public static Boolean IsAutomaticallySuspendBitLockerEnabled
        {
            get
            {
                return _isAutomaticallySuspendBitLockerEnabled;
            }
            set
            {
                _isAutomaticallySuspendBitLockerEnabled = value;
            }
        }

        /// <summary>
        /// Denotes whether this component update operation is blocked due to lack of Power Adapter.
        /// </summary>
        public bool IsPowerAdapterConnectionRequired
        {
            get
            {
                // Uses the shared static value, which only changes when the page view model pushes
                // a new reading.
                return (RequiresPowerAdapter && !IsPowerAdapterConnected);
            }
        }

        /// <summary>
        /// Indicate whether component is Self Update or not.
        /// </summary>
        public bool IsSelfUpdate
        {
            get
            {
                return Info.IsSelfUpdatePackage;
            }
        }

        /// <summary>
        /// Indicate whether UI needs To show Warning for Upadte component Or Not
        /// </summary>
        public bool DisplayDockUpdateIcon
        {
            get
            {
                return Info.IsDockUpdate;
            }
        }

        private readonly ILog _logger = LogManager.GetLogger(typeof(UpdateComponentViewModel));

        #region Private Variables
        private static bool _isBitLockerOperationInProgress;
        private static bool _isBitLockerEnabled;
        private static bool _isAutomaticallySuspendBitLockerEnabled;
        #endregion
        #endregion

        /// <summary>
        /// Logs and throws ArgumentNullException for null info, so Info is set on every constructed
        /// instance.
        /// </summary>
        public UpdateComponentViewModel(ComponentInfo info)
            : base()
        {
            if (info != null)
            {
                Info = info;
            }
            else
            {

                _logger.Error("Exception Occurred. Component Info is null");
                throw new ArgumentNullException("Component Info");
            }
        }

        /// <summary>
        /// Key/value set logged when a component is hidden. Derived classes can override it to
        /// change the fields. Values come straight from ComponentInfo and are not checked.
        /// </summary>
        protected virtual Dictionary<string, string> GetLogDataForHide(ComponentInfo component)
        {
            return new Dictionary<string, string>
                {
                    { "Type", "Hidden" },
                    { "ReleaseID", component.ReleaseID },
                    { "Name", component.Name },
                    { "Description", component.Description },
                    { "VendorVersion", component.DisplayVersion },
                    { "Criticality", component.DisplayUrgency },
                    { "Date", component.Date },
                    { "UpdateType", component.DisplayUpdateType },
                    { "Category", component.Category }
                };
        }

        #region Commands
        private DelegateCommand<string> _launchUpdateWebLinkCmd;

        public ICommand LaunchUpdateWebLinkCommand
        {
            get
            {
                if (_launchUpdateWebLinkCmd == null)
                {
                    _launchUpdateWebLinkCmd = new DelegateCommand<string>(DoLaunchUpdateWebLink);
                }
                return _launchUpdateWebLinkCmd;
            }
        }

        private void DoLaunchUpdateWebLink(string id)
        {
            // Splits the culture name on '-': "en-US" gives language "en" and country "US", and
            // "fr" gives "fr" and an empty country.
            String[] cultureNameParts = CultureInfo.CurrentCulture.Name.Split('-');
            String cultureLang = cultureNameParts[0];
            String cultureCountry = cultureNameParts.Length > 1 ? cultureNameParts[1] : String.Empty;

            // The support URL format receives the id as {0}, the language as {1} and the country
            // as {2}.
            string url = string.Format(CommonCfg.TorritixSupportInfoUrl, id, cultureLang, cultureCountry );
            try
            {
                // Failures, such as no handler being registered for the URL, are only logged. The
                // user gets no message.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }
    #endregion

        private delegate void StaticPropertyValueChangedCallback();
    }
}
