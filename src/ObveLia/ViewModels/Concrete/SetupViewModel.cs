using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    /// <summary>
    /// The first-run setup in normal mode.
    /// </summary>
    public sealed class SetupViewModel : SetupViewModelBase
    {
    }
}
