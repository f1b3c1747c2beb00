namespace Torritix.RALTARIO.ViewModels.Mock
{
    using Torritix.RALTARIO.ViewModels.Interface;
    using Torritix.RALTARIO.ViewModels.Base;

    /// <summary>
    /// Adds nothing to UpdateFilterTabViewModelBase; all behavior comes from the base class.
    /// </summary>
    public class UpdateFilterTabViewModel : UpdateFilterTabViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the UpdateFilterTabViewModel class.
        /// </summary>
        public UpdateFilterTabViewModel()
        {
        }
    }
}
