using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    /// <summary>
    /// The update filter settings in normal mode.
    /// </summary>
    public sealed class UpdateFilterTabViewModel : UpdateFilterTabViewModelBase
    {
    }
}
