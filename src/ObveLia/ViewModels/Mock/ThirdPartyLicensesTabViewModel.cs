namespace Torritix.RALTARIO.ViewModels.Mock
{
    using Torritix.RALTARIO.ViewModels.Base;

    /// <summary>
    /// Adds nothing to ThirdPartyLicensesTabViewModelBase; all behavior comes from the base class.
    /// </summary>
    public sealed class ThirdPartyLicensesTabViewModel : ThirdPartyLicensesTabViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the ThirdPartyLicensesTabViewModel class.
        /// </summary>
        public ThirdPartyLicensesTabViewModel()
        {
        }
    }
}
