using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    /// <summary>
    /// The third-party licences in normal mode.
    /// </summary>
    public sealed class ThirdPartyLicensesTabViewModel : ThirdPartyLicensesTabViewModelBase
    {
    }
}
