using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    /// <summary>
    /// The update schedule settings in normal mode.
    /// </summary>
    public sealed class ScheduleTabViewModel : ScheduleTabViewModelBase
    {
    }
}
