using System.Linq;
using Torritix.GUI.Core.Constants;
using System.Windows.Input;
using Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Device category filter group. Each category has a settable Selected flag and a get-only
    /// Enabled flag. The view model alone decides whether a check box can be changed, and the view
    /// cannot override it. IUpdateFilterTabViewModel inherits this interface, so a category added
    /// here must also be implemented by every class that implements the tab view model.
    /// </summary>
    public interface IUpdateFilterDeviceCategory
    {
        /// <summary>
        /// Returns or sets the Audio flag. True if it shows all the updates related to Audio updates. Otherwise it does not show any Audio update. 
        /// </summary>
        bool IsAudioSelected { get; set; }

        /// <summary>
        /// Returns or sets the Chipset flag. True if it shows all the updates related to Chipset updates. Otherwise it does not show any Chipset update. 
        /// </summary>
        bool IsChipsetSelected { get; set; }

        /// <summary>
        /// Returns or sets the Input flag. True if it shows all the updates related to Input updates. Otherwise it does not show any Input update. 
        /// </summary>
        bool IsInputSelected { get; set; }

        /// <summary>
        /// Returns or sets the Network flag. True if it shows all the updates related to Network updates. Otherwise it does not show any Network update. 
        /// </summary>
        bool IsNetworkSelected { get; set; }

        /// <summary>
        /// Returns or sets the Storage flag. True if it shows all the updates related to Storage updates. Otherwise it does not show any Storage update. 
        /// </summary>
        bool IsStorageSelected { get; set; }

        /// <summary>
        /// Returns or sets the Video flag. True if it shows all the updates related to Video updates. Otherwise it does not show any Video update. 
        /// </summary>
        bool IsVideoSelected { get; set; }

        /// <summary>
        /// Returns or sets the Other flag. True if it shows all the updates related to "Other" category. Otherwise it does not show any "Other" update. 
        /// "Other" category are BIOSConfig, USBCPowerManagement 
        /// </summary>
        bool IsDeviceCategoryOtherSelected { get; set; }

        /// <summary>
        /// Flag to determine whether "Audio" check box is enabled or disabled based on selections
        /// </summary>
        bool IsAudioSelectedEnabled { get; }

        /// <summary>
        /// Flag to determine whether "Chipset" check box is enabled or disabled based on selections
        /// </summary>
        bool IsChipsetSelectedEnabled { get; }

        /// <summary>
        /// Flag to determine whether "Input" check box is enabled or disabled based on selections
        /// </summary>
        bool IsInputSelectedEnabled { get; }

        /// <summary>
        /// Flag to determine whether "Netwrok" check box is enabled or disabled based on selections
        /// </summary>
        bool IsNetworkSelectedEnabled { get; }

        /// <summary>
        /// Flag to determine whether "Storage" check box is enabled or disabled based on selections
        /// </summary>
        bool IsStorageSelectedEnabled { get; }

        /// <summary>
        /// Flag to determine whether "Video" check box is enabled or disabled based on selections
        /// </summary>
        bool IsVideoSelectedEnabled { get; }

        /// <summary>
        /// Flag to determine whether "Other" check box is enabled or disabled based on selections
        /// </summary>
        bool IsDeviceCategoryOtherSelectedEnabled { get; }
    }

    /// <summary>
    /// Recommendation level filter group, using the same pattern as the device categories: each
    /// level pairs a settable Selected flag with a get-only Enabled flag. It covers four levels:
    /// Critical, Security, Recommended and Optional. A new level needs both flags here and an
    /// implementation in each IUpdateFilterTabViewModel class, because that interface inherits this
    /// one.
    /// </summary>
    public interface IUpdateFilterRecommendationLevel
    {
        /// <summary>
        /// Returns or sets the Critical flag. True if it shows all the Critical updates. Otherwise it does not show any Critical updates. 
        /// </summary>
        bool IsCriticalUpdatesSelected { get; set; }

        /// <summary>
        /// Returns or sets the Security flag. True if it shows all the Security updates. Otherwise it does not show any Security updates. 
        /// </summary>
        bool IsSecurityUpdatesSelected { get; set; }

        /// <summary>
        /// Returns or sets the Recommended flag. True if it shows all the Recommended updates. Otherwise it does not show any Recommended updates. 
        /// </summary>
        bool IsRecommendedUpdatesSelected { get; set; }

        /// <summary>
        /// Returns or sets the Optional flag. True if it shows all the Optional updates. Otherwise it does not shows any Optional updates. 
        /// </summary>
        bool IsOptionalUpdatesSelected { get; set; }

        /// <summary>
        /// Flag to determine whether "Critical" check box is enabled or disabled based on selections
        /// </summary>
        bool IsCriticalUpdatesEnabled { get; }

        /// <summary>
        /// Flag to determine whether "Security" check box is enabled or disabled based on selections
        /// </summary>
        bool IsSecurityUpdatesEnabled { get; }

        /// <summary>
        /// Flag to determine whether "Recommended" check box is enabled or disabled based on selections
        /// </summary>
        bool IsRecommendedUpdatesEnabled { get; }

        /// <summary>
        /// Flag to determine whether "Ooptional" check box is enabled or disabled based on selections
        /// </summary>
        bool IsOptionalUpdatesEnabled { get; }
    }

    /// <summary>
    /// Update type filter group, again pairing each settable Selected flag with a get-only Enabled
    /// flag. The two Other flags are separate members: IsUpdateTypeOtherSelected here and
    /// IsDeviceCategoryOtherSelected in the device category group. Each has its own Enabled flag,
    /// so changing one does not touch the other.
    /// </summary>
    public interface IUpdateFilterUpdateType
    {
        /// <summary>
        /// It returns or sets the Driver flag. True if it shows all the driver updates. Otherwise it does not show any driver updates.
        /// </summary>
        bool IsDriverSelected { get; set; }

        /// <summary>
        /// Returns or sets the Application flag. True if it shows all the application updates. Otherwise it does not show any application updates.         
        /// </summary>
        bool IsApplicationSelected { get; set; }

        /// <summary>
        /// Returns or sets the BIOS flag. True if it shows all the BIOS updates. Otherwise it does not show any BIOS updates
        /// </summary>
        bool IsBiosSelected { get; set; }

        /// <summary>
        /// Returns or sets the Firmware flag. True if it shows all the Firmware updates. Otherwise it does not show any Firmware updates.        
        /// </summary>
        bool IsFirmwareSelected { get; set; }

        /// <summary>
        /// Returns or sets the Utility flag. True if it shows all the Utility updates. Otherwise it does not show any Utility updates 
        /// "Utility" are SaveMyStuf, TorritixFactoryFirmwareRestore
        /// </summary>
        bool IsUtilitySelected { get; set; }

        /// <summary>
        /// Returns or sets the Other flag. True if it shows all the "Other" category updates. Otherwise it does not show any Other updates  
        /// "Other" category are Hotfix type updates   
        /// </summary>
        bool IsUpdateTypeOtherSelected { get; set; }

        /// <summary>
        /// Flag to determine whether "Driver" check box is enabled or disabled based on selections
        /// </summary>
        bool IsDriverSelectedEnabled { get; }

        /// <summary>
        /// Flag to determine whether "Application" check box is enabled or disabled based on selections
        /// </summary>
        bool IsApplicationSelectedEnabled { get; }

        /// <summary>
        /// Flag to determine whether "BIOS" check box is enabled or disabled based on selections
        /// </summary>
        bool IsBiosSelectedEnabled { get; }

        /// <summary>
        /// Flag to determine whether "Firmware" check box is enabled or disabled based on selections
        /// </summary>
        bool IsFirmwareSelectedEnabled { get; }

        /// <summary>
        /// Flag to determine whether "Utility" check box is enabled or disabled based on selections
        /// </summary>
        bool IsUtilitySelectedEnabled { get; }

        /// <summary>
        /// Flag to determine whether "Other" check box is enabled or disabled based on selections
        /// </summary>
        bool IsUpdateTypeOtherSelectedEnabled { get; }
    }

    /// <summary>
    /// Combines the three filter groups with IViewModel, so one object serves every filter check
    /// box plus the FilterApplicableMode radio buttons. ValidateFiltersApplied returns whether the
    /// current selections allow the application to continue. IUpdateViewModel also declares a
    /// settable MandatoryFilterTextIsVisible, so this interface and the update view model each
    /// carry their own copy of that flag.
    /// </summary>
    public interface IUpdateFilterTabViewModel : IUpdateFilterRecommendationLevel, IUpdateFilterUpdateType, IUpdateFilterDeviceCategory, IViewModel
    {
        /// <summary>
        /// Command that evaluates the current selections that verifies the validation of the selection allows the continued operation of the application
        /// </summary>
        bool ValidateFiltersApplied();

        /// <summary>
        /// Returns the selected FilterApplicableMaode from the GUI.
        /// </summary>
        FilterApplicableModes FilterApplicableMode { get; set; }

        /// <summary>
        /// returns a command that decides the value of selected radio button
        /// </summary>
        ICommand FilterApplicableModeCommand { get; }

        /// <summary>
        /// determines if the radio buttons are enabled or disabled
        /// </summary>
        bool IsFilterApplicableModeEnabled { get; }

        /// <summary>
        /// Gets/Sets the visibility of the mandatory message
        /// </summary>
        bool MandatoryFilterTextIsVisible { get; set; }

    }


}
