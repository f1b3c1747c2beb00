using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    /// <summary>
    /// Adds nothing to SetupViewModelBase; all behavior comes from the base class.
    /// </summary>
    public sealed class SetupViewModel : SetupViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the SetupViewModel class.
        /// </summary>
        public SetupViewModel()
        {
        }
    }
}
