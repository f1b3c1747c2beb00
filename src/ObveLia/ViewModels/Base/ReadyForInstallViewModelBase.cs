using Torritix.Clarity.MVVM;
using System.Collections.Generic;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// View model for the ready-for-install step; it only exposes the list of downloaded updates it
    /// was given.
    /// </summary>
    public class ReadyForInstallViewModelBase : ViewModel, IReadyForInstallViewModel
    {
        private List<ComponentInfo> _successfullyDownloadedUpdates;

        /// <summary>
        /// Constructor for the view model
        /// </summary>
        /// <param name="downloadedUpdates">The successfully downloaded updates</param>
        public ReadyForInstallViewModelBase(List<ComponentInfo> downloadedUpdates)
        {
            // The caller's list is stored by reference, so later changes to it show through
            // SuccessfullyDownloadedUpdates; a null list is kept as null.
            _successfullyDownloadedUpdates = downloadedUpdates;
        }

        /// <summary>
        /// All of the successfully downloaded updates
        /// </summary>
        public List<ComponentInfo> SuccessfullyDownloadedUpdates
        {
            get { return _successfullyDownloadedUpdates; }
        }
    }
}
