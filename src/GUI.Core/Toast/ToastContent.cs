using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using Torritix.GUI.Core.Extensions;
using Torritix.GUI.Core.TrayElements;
using Torritix.Obviria.Logger;
using Application = System.Windows.Application;

namespace Torritix.GUI.Core.Toast
{
    /// <summary>
    /// A notification of the packaged (universal) application: a notification-area balloon, shown by Windows as a
    /// toast. Clicking it sends the toast's command back to the application through its protocol,
    /// <c>raltario.centennial://toasthandler/Execute/{toast name}/{command}</c>, which the application's URI handler
    /// dispatches to the toast result view model; a toast that is dismissed or times out does nothing.
    /// </summary>
    public abstract class ToastContent
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ToastContent));

        /// <summary>
        /// Protocol and host under which the application handles toast commands.
        /// </summary>
        private const string TOAST_HANDLER_URI = "raltario.centennial://toasthandler";

        /// <summary>
        /// How long Windows shows the toast (it may use its own setting instead).
        /// </summary>
        private const int TOAST_TIMEOUT_MS = 10000;

        /// <summary>
        /// The toasts being shown; they are kept until they are clicked or closed.
        /// </summary>
        private static readonly HashSet<NotifyIcon> _ShownToasts = new HashSet<NotifyIcon>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ToastContent"/> class.
        /// </summary>
        /// <param name="toastName">The toast name sent back with its command (e.g. DownloadReady).</param>
        /// <param name="title">The title of the toast (the application name).</param>
        /// <param name="message">The text of the toast.</param>
        /// <param name="commandId">The command sent back when the user clicks the toast.</param>
        protected ToastContent(string toastName, string title, string message, string commandId)
        {
            ToastName = toastName;
            Title = title;
            Message = message;
            CommandId = commandId;
        }

        /// <summary>
        /// Gets the toast name sent back with its command.
        /// </summary>
        private string ToastName { get; set; }

        /// <summary>
        /// Gets the title of the toast.
        /// </summary>
        private string Title { get; set; }

        /// <summary>
        /// Gets the text of the toast.
        /// </summary>
        private string Message { get; set; }

        /// <summary>
        /// Gets the command sent back when the user clicks the toast.
        /// </summary>
        private string CommandId { get; set; }

        /// <summary>
        /// Gets the URI that the click on the toast opens.
        /// </summary>
        private Uri ActivationUri
        {
            get { return new Uri(TOAST_HANDLER_URI + "/Execute/" + Uri.EscapeDataString(ToastName) + "/" + Uri.EscapeDataString(CommandId)); }
        }

        /// <summary>
        /// Shows the toast.
        /// </summary>
        public void Show()
        {
            var notifyIcon = new NotifyIcon
            {
                Icon = TrayIconImage.GetApplicationIcon(),
                Text = Title.Length < 64 ? Title : Title.Substring(0, 63),
                Visible = true
            };

            Uri activationUri = ActivationUri;
            notifyIcon.BalloonTipClicked += (sender, e) =>
            {
                _Logger.Info("Toast " + ToastName + " clicked: " + activationUri);
                try
                {
                    Process.Start(activationUri.AbsoluteUri);
                }
                catch (Exception ex)
                {
                    _Logger.Error("Unable to send the toast command " + activationUri, ex);
                }
                Remove(notifyIcon);
            };
            notifyIcon.BalloonTipClosed += (sender, e) =>
            {
                _Logger.Debug("Toast " + ToastName + " closed");
                Remove(notifyIcon);
            };

            lock (_ShownToasts)
            {
                _ShownToasts.Add(notifyIcon);
            }

            _Logger.Info("Showing toast " + ToastName);
            notifyIcon.ShowBalloonTip(TOAST_TIMEOUT_MS, Title, Message, ToolTipIcon.Info);
        }

        /// <summary>
        /// Looks up a string of the application's resources.
        /// </summary>
        /// <param name="key">The resource key.</param>
        /// <returns>The string.</returns>
        protected static string LoadString(string key)
        {
            return ResourceLookUps.LoadResource<string>(key, Application.Current);
        }

        private static void Remove(NotifyIcon notifyIcon)
        {
            lock (_ShownToasts)
            {
                _ShownToasts.Remove(notifyIcon);
            }

            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }
    }
}
