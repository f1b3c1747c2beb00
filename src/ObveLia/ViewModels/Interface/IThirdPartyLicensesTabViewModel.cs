using System.ComponentModel;


namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for ThirdPartyLicensesTabViewModel.cs.
    /// </summary>
    public interface IThirdPartyLicensesTabViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the license text
        /// </summary>
        string LicenseText { get; }
    }
}
