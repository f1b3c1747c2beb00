using System;
using Torritix.RALTARIO.ViewModels.Extensions;

namespace Torritix.Obviria.UpdateCore
{
    /// <summary>
    /// The live update of the inventory collector in the classic driver restore: it reports its completion or its
    /// fatal error through the callbacks it is created with.
    /// </summary>
    public class InventoryComponentUpdate
    {
        private readonly InternalUpdateCompletedCallback _Completed;
        private readonly InternalUpdateFatalErrorCallback _FatalError;

        /// <summary>
        /// Creates the live update with its callbacks.
        /// </summary>
        /// <param name="completed">Called when the update has completed.</param>
        /// <param name="fatalError">Called when the update failed.</param>
        public InventoryComponentUpdate(InternalUpdateCompletedCallback completed, InternalUpdateFatalErrorCallback fatalError)
        {
            _Completed = completed;
            _FatalError = fatalError;
        }
    }
}
