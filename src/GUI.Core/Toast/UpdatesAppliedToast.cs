namespace Torritix.GUI.Core.Toast
{
    /// <summary>
    /// Toast telling that the updates were applied. A click opens the application's result screen.
    /// </summary>
    public class UpdatesAppliedToast : ToastContent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdatesAppliedToast"/> class.
        /// </summary>
        /// <param name="appName">The application name (the toast's title).</param>
        public UpdatesAppliedToast(string appName)
            : base("UpdatesApplied", appName, LoadString("localSystemUpdatesApplied"), "ShowUpdatesAppliedGUI")
        {
        }
    }
}
