using System.Runtime.CompilerServices;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    /// <summary>
    /// Mock variant, picked by the locator when designer mode or the mock flag is on; it adds
    /// nothing to MainViewModelBase.
    /// </summary>
    public sealed class MainViewModel : MainViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel( )
        {
        }
    }
}
