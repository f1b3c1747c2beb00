using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The application's message box: a <see cref="Torritix_Window"/> with a heading, a message, an image and
    /// the buttons of a <see cref="MessageBoxButton"/>, shown modally by the static <c>Show</c> methods. The
    /// window title, icon and button texts come from the static defaults the application sets at start-up.
    /// </summary>
    public partial class Torritix_MessageBox : Torritix_Window
    {
        #region Fields

        private MessageBoxResult _result;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a message box with its texts, image and buttons.
        /// </summary>
        /// <param name="headingText">The heading, shown in bold above the message.</param>
        /// <param name="messageText">The message.</param>
        /// <param name="button">The buttons to show.</param>
        /// <param name="icon">The image to show beside the texts.</param>
        /// <param name="defaultResult">The button that Enter presses; <see cref="MessageBoxResult.None"/> for the first one.</param>
        private Torritix_MessageBox(string headingText, string messageText, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            InitializeComponent();

            Title = DefaultTitle ?? string.Empty;
            if (DefaultIcon != null)
            {
                Icon = DefaultIcon;
            }

            heading.Text = headingText ?? string.Empty;
            heading.Visibility = string.IsNullOrEmpty(headingText) ? Visibility.Collapsed : Visibility.Visible;
            message.Text = messageText ?? string.Empty;

            image.Source = GetImage(icon);
            image.Visibility = image.Source == null ? Visibility.Collapsed : Visibility.Visible;

            // Closing the window without a button gives what Escape would give.
            _result = button == MessageBoxButton.OK ? MessageBoxResult.OK
                : button == MessageBoxButton.YesNo ? MessageBoxResult.No
                : MessageBoxResult.Cancel;

            switch (button)
            {
                case MessageBoxButton.OK:
                    AddButton(OkText ?? "OK", MessageBoxResult.OK, defaultResult, true);
                    break;
                case MessageBoxButton.OKCancel:
                    AddButton(OkText ?? "OK", MessageBoxResult.OK, defaultResult, false);
                    AddButton(CancelText ?? "Cancel", MessageBoxResult.Cancel, defaultResult, true);
                    break;
                case MessageBoxButton.YesNo:
                    AddButton(YesText ?? "Yes", MessageBoxResult.Yes, defaultResult, false);
                    AddButton(NoText ?? "No", MessageBoxResult.No, defaultResult, true);
                    break;
                case MessageBoxButton.YesNoCancel:
                    AddButton(YesText ?? "Yes", MessageBoxResult.Yes, defaultResult, false);
                    AddButton(NoText ?? "No", MessageBoxResult.No, defaultResult, false);
                    AddButton(CancelText ?? "Cancel", MessageBoxResult.Cancel, defaultResult, true);
                    break;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the title of every message box.
        /// </summary>
        public static string DefaultTitle { get; set; }

        /// <summary>
        /// Gets or sets the window icon of every message box.
        /// </summary>
        public static ImageSource DefaultIcon { get; set; }

        /// <summary>
        /// Gets or sets the text of the "OK" button.
        /// </summary>
        public static string OkText { get; set; }

        /// <summary>
        /// Gets or sets the text of the "Cancel" button.
        /// </summary>
        public static string CancelText { get; set; }

        /// <summary>
        /// Gets or sets the text of the "Yes" button.
        /// </summary>
        public static string YesText { get; set; }

        /// <summary>
        /// Gets or sets the text of the "No" button.
        /// </summary>
        public static string NoText { get; set; }

        #endregion

        #region Show

        /// <summary>
        /// Shows a message box in front of the application's active window.
        /// </summary>
        /// <param name="heading">The heading.</param>
        /// <param name="message">The message.</param>
        /// <param name="button">The buttons to show.</param>
        /// <param name="icon">The image to show.</param>
        /// <returns>The button the user chose.</returns>
        public static MessageBoxResult Show(string heading, string message, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(null, heading, message, button, icon, MessageBoxResult.None, false);
        }

        /// <summary>
        /// Shows a message box in front of a window.
        /// </summary>
        /// <param name="owner">The window the message box belongs to; the active window when <c>null</c>.</param>
        /// <param name="heading">The heading.</param>
        /// <param name="message">The message.</param>
        /// <param name="button">The buttons to show.</param>
        /// <param name="icon">The image to show.</param>
        /// <returns>The button the user chose.</returns>
        public static MessageBoxResult Show(Window owner, string heading, string message, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(owner, heading, message, button, icon, MessageBoxResult.None, false);
        }

        /// <summary>
        /// Shows a message box in front of a window.
        /// </summary>
        /// <param name="owner">The window the message box belongs to; the active window when <c>null</c>.</param>
        /// <param name="heading">The heading.</param>
        /// <param name="message">The message.</param>
        /// <param name="button">The buttons to show.</param>
        /// <param name="icon">The image to show.</param>
        /// <param name="defaultResult">The button that Enter presses; <see cref="MessageBoxResult.None"/> for the first one.</param>
        /// <param name="topmost"><c>true</c> to keep the message box above all other windows.</param>
        /// <returns>The button the user chose.</returns>
        public static MessageBoxResult Show(Window owner, string heading, string message, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, bool topmost)
        {
            Torritix_MessageBox box = new Torritix_MessageBox(heading, message, button, icon, defaultResult);
            box.Topmost = topmost;
            if (owner != null && owner.IsVisible)
            {
                box.Owner = owner;
            }

            box.ShowDialog(string.Empty);
            return box._result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds one button that closes the box with <paramref name="result"/>.
        /// </summary>
        private void AddButton(string text, MessageBoxResult result, MessageBoxResult defaultResult, bool isCancel)
        {
            Torritix_Button button = new Torritix_Button
            {
                Content = text,
                MinWidth = 80,
                Margin = new Thickness(5, 0, 0, 0),
                IsCancel = isCancel,
                IsDefault = defaultResult == result || (defaultResult == MessageBoxResult.None && buttons.Children.Count == 0)
            };
            button.Click += (sender, e) =>
            {
                _result = result;
                e.Handled = true;
                Close();
            };
            buttons.Children.Add(button);
        }

        /// <summary>
        /// Gets the system image of a <see cref="MessageBoxImage"/>, or <c>null</c> for none.
        /// </summary>
        private static ImageSource GetImage(MessageBoxImage icon)
        {
            System.Drawing.Icon systemIcon;
            switch (icon)
            {
                case MessageBoxImage.Hand:
                    systemIcon = SystemIcons.Hand;
                    break;
                case MessageBoxImage.Question:
                    systemIcon = SystemIcons.Question;
                    break;
                case MessageBoxImage.Exclamation:
                    systemIcon = SystemIcons.Exclamation;
                    break;
                case MessageBoxImage.Asterisk:
                    systemIcon = SystemIcons.Asterisk;
                    break;
                default:
                    return null;
            }

            return Imaging.CreateBitmapSourceFromHIcon(systemIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        #endregion
    }
}
