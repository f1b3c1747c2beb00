namespace Torritix.GUI.Core.Toast
{
    /// <summary>
    /// Toast telling that the system must restart to finish the updates. A click opens the application's restart screen.
    /// </summary>
    public class RebootRequiredToast : ToastContent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RebootRequiredToast"/> class.
        /// </summary>
        /// <param name="appName">The application name (the toast's title).</param>
        public RebootRequiredToast(string appName)
            : base("RebootRequired", appName, LoadString("localSystemRebootMessage"), "ShowGUIRestart")
        {
        }
    }
}
