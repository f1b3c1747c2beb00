using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    /// <summary>
    /// The settings import and export in normal mode.
    /// </summary>
    public sealed class ImportExportTabViewModel : ImportExportTabViewModelBase
    {
    }
}
