using Torritix.RALTARIO.ViewModels.Extensions;
using System.Collections.Generic;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for the ReadyForInstallViewModel class
    /// </summary>
    public interface IReadyForInstallViewModel : IViewModel
    {
        /// <summary>
        /// Returns the list of downloaded updates
        /// </summary>
        List<ComponentInfo> SuccessfullyDownloadedUpdates { get; }
    }
}
