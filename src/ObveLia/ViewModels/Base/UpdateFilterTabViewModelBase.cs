using System.Windows.Input;
using Torritix.Clarity.MVVM;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The Update Filter tab of the settings: which recommendation levels, update types and device categories the
    /// scan offers (Settings.UpdateFilter), and whether the filter applies to the applicable updates only.
    /// </summary>
    public class UpdateFilterTabViewModelBase : ViewModel, IUpdateFilterTabViewModel
    {
        private DelegateCommand<FilterApplicableModes> _filterApplicableModeCmd;
        private bool _mandatoryFilterTextIsVisible;
        #region RecommendedLevel
        /// <summary>
        /// The CriticalUpdatesSelected filter value.
        /// </summary>
        public bool IsCriticalUpdatesSelected
        {
            get { return (bool)Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected = value; }, "IsCriticalUpdatesSelected"); }
        }

        /// <summary>
        /// True if the user may change <see cref="IsCriticalUpdatesSelected"/>.
        /// </summary>
        public bool IsCriticalUpdatesEnabled => Common.IsControlEnabled();

        /// <summary>
        /// The SecurityUpdatesSelected filter value.
        /// </summary>
        public bool IsSecurityUpdatesSelected
        {
            get { return (bool)Settings.UpdateFilter.RecommendedLevel.IsSecurityUpdatesSelected; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.RecommendedLevel.IsSecurityUpdatesSelected = value; }, "IsSecurityUpdatesSelected"); }
        }

        /// <summary>
        /// True if the user may change <see cref="IsSecurityUpdatesSelected"/>.
        /// </summary>
        public bool IsSecurityUpdatesEnabled => Common.IsControlEnabled();

        /// <summary>
        /// The RecommendedUpdatesSelected filter value.
        /// </summary>
        public bool IsRecommendedUpdatesSelected
        {
            get { return (bool)Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected = value; }, "IsRecommendedUpdatesSelected"); }
        }

        /// <summary>
        /// True if the user may change <see cref="IsRecommendedUpdatesSelected"/>.
        /// </summary>
        public bool IsRecommendedUpdatesEnabled => Common.IsControlEnabled();

        /// <summary>
        /// The OptionalUpdatesSelected filter value.
        /// </summary>
        public bool IsOptionalUpdatesSelected
        {
            get { return (bool)Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected = value; }, "IsOptionalUpdatesSelected"); }
        }

        /// <summary>
        /// True if the user may change <see cref="IsOptionalUpdatesSelected"/>.
        /// </summary>
        public bool IsOptionalUpdatesEnabled => Common.IsControlEnabled();

        #endregion
        #region UpdateType
        /// <summary>
        /// The DriverSelected filter value.
        /// </summary>
        public bool IsDriverSelected
        {
            get { return (bool)Settings.UpdateFilter.UpdateType.IsDriverSelected; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.UpdateType.IsDriverSelected = value; }, "IsDriverSelected"); }
        }

        /// <summary>
        /// True if the user may change <see cref="IsDriverSelected"/>.
        /// </summary>
        public bool IsDriverSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// The ApplicationSelected filter value.
        /// </summary>
        public bool IsApplicationSelected
        {
            get { return (bool)Settings.UpdateFilter.UpdateType.IsApplicationSelected; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.UpdateType.IsApplicationSelected = value; }, "IsApplicationSelected"); }
        }

        /// <summary>
        /// True if the user may change <see cref="IsApplicationSelected"/>.
        /// </summary>
        public bool IsApplicationSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// The BiosSelected filter value.
        /// </summary>
        public bool IsBiosSelected
        {
            get { return (bool)Settings.UpdateFilter.UpdateType.IsBiosSelected; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.UpdateType.IsBiosSelected = value; }, "IsBiosSelected"); }
        }

        /// <summary>
        /// True if the user may change <see cref="IsBiosSelected"/>.
        /// </summary>
        public bool IsBiosSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// The FirmwareSelected filter value.
        /// </summary>
        public bool IsFirmwareSelected
        {
            get { return (bool)Settings.UpdateFilter.UpdateType.IsFirmwareSelected; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.UpdateType.IsFirmwareSelected = value; }, "IsFirmwareSelected"); }
        }

        /// <summary>
        /// True if the user may change <see cref="IsFirmwareSelected"/>.
        /// </summary>
        public bool IsFirmwareSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// The UtilitySelected filter value.
        /// </summary>
        public bool IsUtilitySelected
        {
            get { return (bool)Settings.UpdateFilter.UpdateType.IsUtilitySelected; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.UpdateType.IsUtilitySelected = value; }, "IsUtilitySelected"); }
        }

        /// <summary>
        /// True if the user may change <see cref="IsUtilitySelected"/>.
        /// </summary>
        public bool IsUtilitySelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// The UpdateTypeOtherSelected filter value.
        /// </summary>
        public bool IsUpdateTypeOtherSelected
        {
            get { return (bool)Settings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected = value; }, "IsUpdateTypeOtherSelected"); }
        }

        /// <summary>
        /// True if the user may change <see cref="IsUpdateTypeOtherSelected"/>.
        /// </summary>
        public bool IsUpdateTypeOtherSelectedEnabled => Common.IsControlEnabled();

        #endregion
        #region DeviceCategory
        /// <summary>
        /// The AudioSelected filter value.
        /// </summary>
        public bool IsAudioSelected
        {
            get { return (bool)Settings.UpdateFilter.DeviceCategory.IsAudioSelected; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.DeviceCategory.IsAudioSelected = value; }, "IsAudioSelected"); }
        }

        /// <summary>
        /// True if the user may change <see cref="IsAudioSelected"/>.
        /// </summary>
        public bool IsAudioSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// The ChipsetSelected filter value.
        /// </summary>
        public bool IsChipsetSelected
        {
            get { return (bool)Settings.UpdateFilter.DeviceCategory.IsChipsetSelected; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.DeviceCategory.IsChipsetSelected = value; }, "IsChipsetSelected"); }
        }

        /// <summary>
        /// True if the user may change <see cref="IsChipsetSelected"/>.
        /// </summary>
        public bool IsChipsetSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// The InputSelected filter value.
        /// </summary>
        public bool IsInputSelected
        {
            get { return (bool)Settings.UpdateFilter.DeviceCategory.IsInputSelected; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.DeviceCategory.IsInputSelected = value; }, "IsInputSelected"); }
        }

        /// <summary>
        /// True if the user may change <see cref="IsInputSelected"/>.
        /// </summary>
        public bool IsInputSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// The NetworkSelected filter value.
        /// </summary>
        public bool IsNetworkSelected
        {
            get { return (bool)Settings.UpdateFilter.DeviceCategory.IsNetworkSelected; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.DeviceCategory.IsNetworkSelected = value; }, "IsNetworkSelected"); }
        }

        /// <summary>
        /// True if the user may change <see cref="IsNetworkSelected"/>.
        /// </summary>
        public bool IsNetworkSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// The StorageSelected filter value.
        /// </summary>
        public bool IsStorageSelected
        {
            get { return (bool)Settings.UpdateFilter.DeviceCategory.IsStorageSelected; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.DeviceCategory.IsStorageSelected = value; }, "IsStorageSelected"); }
        }

        /// <summary>
        /// True if the user may change <see cref="IsStorageSelected"/>.
        /// </summary>
        public bool IsStorageSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// The VideoSelected filter value.
        /// </summary>
        public bool IsVideoSelected
        {
            get { return (bool)Settings.UpdateFilter.DeviceCategory.IsVideoSelected; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.DeviceCategory.IsVideoSelected = value; }, "IsVideoSelected"); }
        }

        /// <summary>
        /// True if the user may change <see cref="IsVideoSelected"/>.
        /// </summary>
        public bool IsVideoSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// The DeviceCategoryOtherSelected filter value.
        /// </summary>
        public bool IsDeviceCategoryOtherSelected
        {
            get { return (bool)Settings.UpdateFilter.DeviceCategory.IsDeviceCategoryOtherSelected; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.DeviceCategory.IsDeviceCategoryOtherSelected = value; }, "IsDeviceCategoryOtherSelected"); }
        }

        /// <summary>
        /// True if the user may change <see cref="IsDeviceCategoryOtherSelected"/>.
        /// </summary>
        public bool IsDeviceCategoryOtherSelectedEnabled => Common.IsControlEnabled();

        #endregion
        /// <summary>
        /// Whether the filter selects among the applicable updates or names the updates to include.
        /// </summary>
        public FilterApplicableModes FilterApplicableMode
        {
            get { return Settings.UpdateFilter.FilterApplicableMode; }
            set { UpdateViewSetting(() => { Settings.UpdateFilter.FilterApplicableMode = value; }, "FilterApplicableMode"); }
        }

        /// <summary>
        /// Sets <see cref="FilterApplicableMode"/> (the command parameter is the mode).
        /// </summary>
        public ICommand FilterApplicableModeCommand
        {
            get
            {
                if (_filterApplicableModeCmd == null)
                {
                    _filterApplicableModeCmd = new DelegateCommand<FilterApplicableModes>(mode => FilterApplicableMode = mode);
                }
                return _filterApplicableModeCmd;
            }
        }

        /// <summary>
        /// True if the user may change <see cref="FilterApplicableMode"/>.
        /// </summary>
        public bool IsFilterApplicableModeEnabled => Common.IsControlEnabled();


        /// <summary>
        /// True while the text that asks for a value in each filter group is shown.
        /// </summary>
        public bool MandatoryFilterTextIsVisible
        {
            get { return _mandatoryFilterTextIsVisible; }
            set { SetProperty(ref _mandatoryFilterTextIsVisible, value, "MandatoryFilterTextIsVisible"); }
        }

        /// <summary>
        /// Checks that each filter group (recommendation level, update type, device category) has a selected value;
        /// shows the mandatory-field text if not.
        /// </summary>
        /// <returns>True if the filter is valid.</returns>
        public bool ValidateFiltersApplied()
        {
            bool valid = (IsCriticalUpdatesSelected || IsSecurityUpdatesSelected || IsRecommendedUpdatesSelected || IsOptionalUpdatesSelected)
                && (IsDriverSelected || IsApplicationSelected || IsBiosSelected || IsFirmwareSelected || IsUtilitySelected || IsUpdateTypeOtherSelected)
                && (IsAudioSelected || IsChipsetSelected || IsInputSelected || IsNetworkSelected || IsStorageSelected || IsVideoSelected || IsDeviceCategoryOtherSelected);
            MandatoryFilterTextIsVisible = !valid;
            return valid;
        }
    }
}
