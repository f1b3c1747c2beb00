using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    /// <summary>
    /// The main window's view model in normal mode.
    /// </summary>
    public sealed class MainViewModel : MainViewModelBase
    {
    }
}
