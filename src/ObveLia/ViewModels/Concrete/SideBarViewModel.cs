using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    /// <summary>
    /// The side bar in normal mode: the system data and the last check and installation times come from the
    /// services (<see cref="SideBarViewModelBase.Refresh"/>, called by the main window when it opens).
    /// </summary>
    public sealed class SideBarViewModel : SideBarViewModelBase
    {
    }
}
