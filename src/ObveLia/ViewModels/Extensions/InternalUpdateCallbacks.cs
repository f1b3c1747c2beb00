using System;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// Delegate method for receiving updates available for install
    /// </summary>
    public delegate void InternalUpdateCompletedCallback(InternalUpdateResults results);

    /// <summary>
    /// delegate method for fatal error
    /// </summary>
    public delegate void InternalUpdateFatalErrorCallback(Exception ex);
}
