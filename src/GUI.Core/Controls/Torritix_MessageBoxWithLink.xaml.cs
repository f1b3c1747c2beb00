using Torritix.Clarity.Controls;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;

namespace Torritix.GUI.Core.Controls
{
    /// <summary>
    ///  Implement Message Box with Link
    /// </summary>
    public partial class Torritix_MessageBoxWithLink : Torritix_Window
    {
        #region Fields

        /// <summary>
        /// Starts as None and is written at most once, through the MessageBoxResult setter. A
        /// caller gets None when the dialog closes without any button's Click handler running.
        /// </summary>
        private MessageBoxResult _result;

        public static readonly DependencyProperty DefaultResultProperty;
        public static readonly DependencyProperty HeadingProperty;
        public static readonly DependencyProperty MessageProperty;
        public static readonly DependencyProperty MessageHyperLinkProperty;
        public static readonly DependencyProperty HyperLinkTextProperty;
        public static readonly DependencyProperty HyperLinkProperty;
        public static readonly DependencyProperty MessageBoxButtonProperty;
        public static readonly DependencyProperty MessageBoxImageProperty;
        public static readonly DependencyProperty OkButtonTextProperty;
        public static readonly DependencyProperty CancelButtonTextProperty;
        public static readonly DependencyProperty YesButtonTextProperty;
        public static readonly DependencyProperty NoButtonTextProperty;

        /// <summary>
        /// The default size of the message box.
        /// </summary>
        public static System.Windows.Size DefaultSize;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes the <see cref="Torritix_MessageBoxWithLink"/> class.
        /// </summary>
        static Torritix_MessageBoxWithLink()
        {
            // Registering the same name twice for one owner type throws. These calls therefore
            // belong in the static constructor, which runs once per type.
            DefaultResultProperty = DependencyProperty.Register("DefaultResult", typeof(MessageBoxResult), typeof(Torritix_MessageBoxWithLink), new FrameworkPropertyMetadata(MessageBoxResult.None));
            HeadingProperty = DependencyProperty.Register("Heading", typeof(string), typeof(Torritix_MessageBoxWithLink), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));
            MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(Torritix_MessageBoxWithLink), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));
            MessageHyperLinkProperty = DependencyProperty.Register("MessageHyperLink", typeof(string), typeof(Torritix_MessageBoxWithLink), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));
            HyperLinkTextProperty = DependencyProperty.Register("HyperLinkText", typeof(string), typeof(Torritix_MessageBoxWithLink), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));
            // The registered name is "IsHyperLink", not the field name. XAML bindings must use
            // "IsHyperLink".
            HyperLinkProperty = DependencyProperty.Register("IsHyperLink", typeof(bool), typeof(Torritix_MessageBoxWithLink), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
            // This backs the MessageBoxWithCloseButton property. Bindings see it under the
            // registered name "MessageBoxButton".
            MessageBoxButtonProperty = DependencyProperty.Register("MessageBoxButton", typeof(MessageBoxButton), typeof(Torritix_MessageBoxWithLink), new FrameworkPropertyMetadata(MessageBoxButton.OK));
            MessageBoxImageProperty = DependencyProperty.Register("MessageBoxImage", typeof(MessageBoxImage), typeof(Torritix_MessageBoxWithLink), new FrameworkPropertyMetadata(MessageBoxImage.None, FrameworkPropertyMetadataOptions.AffectsRender));
            // SetupButtons overwrites all four button texts in every instance constructor. These
            // defaults are therefore never what the dialog shows.
            OkButtonTextProperty = DependencyProperty.Register("OkButtonText", typeof(string), typeof(Torritix_MessageBoxWithLink), new FrameworkPropertyMetadata("OK", FrameworkPropertyMetadataOptions.AffectsRender));
            CancelButtonTextProperty = DependencyProperty.Register("CancelButtonText", typeof(string), typeof(Torritix_MessageBoxWithLink), new FrameworkPropertyMetadata("Cancel", FrameworkPropertyMetadataOptions.AffectsRender));
            YesButtonTextProperty = DependencyProperty.Register("YesButtonText", typeof(string), typeof(Torritix_MessageBoxWithLink), new FrameworkPropertyMetadata("Yes", FrameworkPropertyMetadataOptions.AffectsRender));
            NoButtonTextProperty = DependencyProperty.Register("NoButtonText", typeof(string), typeof(Torritix_MessageBoxWithLink), new FrameworkPropertyMetadata("No", FrameworkPropertyMetadataOptions.AffectsRender));
            // ShowMessageWithLink uses this as the minimum, maximum and actual size. Its dialogs
            // are therefore always 400 by 200.
            DefaultSize = new System.Windows.Size(400, 200);
            // With this empty default, ShowMessageWithLink uses the heading alone as the window
            // title.
            DefaultTitle = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Torritix_MessageBoxWithLink"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public Torritix_MessageBoxWithLink(Torritix_Window owner = null)
        {
            InitializeComponent();

            // The static title is read only at construction. Changing DefaultTitle later affects
            // only dialogs created afterwards.
            Title = DefaultTitle;

            // Here the owner argument only chooses the startup location. With no owner the dialog
            // is centered on the screen.
            if (owner == null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            // Without a DefaultIcon the window keeps the icon it already has.
            if (DefaultIcon != null)
            {
                Icon = DefaultIcon;
            }

            // Setup the different buttons in the dialog.
            SetupButtons();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Creates the buttons on the Dialog.
        /// </summary>
        private void SetupButtons()
        {
            //default as OK button
            string value = string.Empty;
            // Each button's text comes from the static override (OkText and so on) if set, then
            // the application resource, then a fixed upper-case fallback. The OK button falls back
            // to "localClose" and "CLOSE", not to "OK".
            if (string.IsNullOrEmpty(OkText))
            {
                value = Application.Current.TryFindResource("localClose") as string;
                if (!string.IsNullOrEmpty(value))
                {
                    OkButtonText = value;
                }
                else
                {
                    OkButtonText = "CLOSE";
                }

            }
            else { OkButtonText = OkText; }

            // The constructor calls SetupButtons only once, so each Click handler is attached
            // exactly once per instance.
            OkButton.Click += this.Ok_Click;

            //default as CANCEL button
            value = string.Empty;
            if (string.IsNullOrEmpty(CancelText))
            {
                value = Application.Current.TryFindResource("localCancel") as string;
                if (!string.IsNullOrEmpty(value))
                {
                    CancelButtonText =value;
                }
                else
                {
                    CancelButtonText = "CANCEL";
                }
            }
            else { CancelButtonText = CancelText; }
            CancelButton.Click += this.Cancel_Click;

            //default as YES
            value = string.Empty;
            if (string.IsNullOrEmpty(YesText))
            {
                value = Application.Current.TryFindResource("localYes") as string;
                if(!string.IsNullOrEmpty(value))
                {
                    YesButtonText = value;
                }
                else
                {
                    YesButtonText = "YES";
                }
            }
            else { YesButtonText = YesText; }
            YesButton.Click += this.Yes_Click;

            //default as NO
            value = string.Empty;
            if (string.IsNullOrEmpty(NoText))
            {
                value = Application.Current.TryFindResource("localNo") as string;
                if (!string.IsNullOrEmpty(value))
                {
                    NoButtonText = value;
                }
                else
                {
                    NoButtonText = "NO";
                }
            }
            else { NoButtonText = NoText; }
            NoButton.Click += this.No_Click;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the message box result.
        /// </summary>
        /// <value>The message box result.</value>
        public MessageBoxResult MessageBoxResult
        {
            get
            {
                return _result;
            }
            private set
            {
                //We should not allow the Result to be changed once set. If user closes the dialog without clicking on buttons on the dialog.
                //we should be able to close the dialog promptly
                if (MessageBoxResult.None == _result)
                {
                    _result = value;
                    // Setting DialogResult closes a window shown as a dialog. Cancel and No close
                    // it with false. OK and Yes, the only other values the handlers set, close it
                    // with true.
                    if (MessageBoxResult.Cancel == _result || MessageBoxResult.No == _result)
                    {
                        DialogResult = false;
                    }
                    else
                    {
                        DialogResult = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the default result.
        /// </summary>
        /// <value>The default result.</value>
        public MessageBoxResult DefaultResult
        {
            get
            {
                return (MessageBoxResult)GetValue(DefaultResultProperty);
            }
            set
            {
                // Enter activates the button whose IsDefault is true. Only OK, Cancel, Yes and No
                // change the flags. None, or any other value, is stored but leaves every IsDefault
                // flag as it was.
                SetValue(DefaultResultProperty, value);
                switch (value)
                {
                    case MessageBoxResult.OK:
                        NoButton.IsDefault = false;
                        YesButton.IsDefault = false;
                        CancelButton.IsDefault = false;
                        OkButton.IsDefault = true;
                        break;

                    case MessageBoxResult.Cancel:
                        OkButton.IsDefault = false;
                        NoButton.IsDefault = false;
                        YesButton.IsDefault = false;
                        CancelButton.IsDefault = true;
                        break;

                    case MessageBoxResult.Yes:
                        OkButton.IsDefault = false;
                        NoButton.IsDefault = false;
                        CancelButton.IsDefault = false;
                        YesButton.IsDefault = true;
                        break;

                    case MessageBoxResult.No:
                        OkButton.IsDefault = false;
                        YesButton.IsDefault = false;
                        CancelButton.IsDefault = false;
                        NoButton.IsDefault = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets the heading.
        /// </summary>
        /// <value>The heading.</value>
        public string Heading
        {
            get
            {
                return (string)GetValue(HeadingProperty);
            }
            set
            {
                SetValue(HeadingProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message
        {
            get
            {
                return (string)GetValue(MessageProperty);
            }
            set
            {
                SetValue(MessageProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the hyperlink.
        /// </summary>
        /// <value>The hyperlink.</value>
        public string MessageHyperLink
        {
            get
            {
                return (string)GetValue(MessageHyperLinkProperty);
            }
            set
            {
                SetValue(MessageHyperLinkProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the hyperlink text.
        /// </summary>
        /// <value>The hyperlink text.</value>
        public string HyperLinkText
        {
            get
            {
                return (string)GetValue(HyperLinkTextProperty);
            }
            set
            {
                SetValue(HyperLinkTextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is hyper link.
        /// </summary>
        /// <value><c>true</c> if this instance is hyper link; otherwise, <c>false</c>.</value>
        public bool IsHyperLink
        {
            get
            {
                return (bool)GetValue(HyperLinkProperty);
            }
            set
            {
                SetValue(HyperLinkProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the message box button to set as default.
        /// </summary>
        /// <value>
        /// The message box with close button.
        /// </value>
        public MessageBoxButton MessageBoxWithCloseButton
        {
            get
            {
                return (MessageBoxButton)GetValue(MessageBoxButtonProperty);
            }

            set
            {
                // The button value passed in is only stored and does not choose which buttons
                // appear. OK is always shown as both the default and the cancel button, so Enter
                // and Esc both click OK. header.HasClose is turned on.
                SetValue(MessageBoxButtonProperty, value);
                OkButton.Visibility = Visibility.Visible;
                OkButton.IsDefault = true;
                OkButton.IsCancel = true;
                header.HasClose = true;
            }
        }

        /// <summary>
        /// Gets or sets the message box image.
        /// </summary>
        /// <value>The message box image.</value>
        public MessageBoxImage MessageBoxImage
        {
            get
            {
                return (MessageBoxImage)GetValue(MessageBoxImageProperty);
            }
            set
            {
                SetValue(MessageBoxImageProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the ok button text.
        /// </summary>
        /// <value>The ok button text.</value>
        public string OkButtonText
        {
            get
            {
                return (string)this.GetValue(OkButtonTextProperty);
            }

            set
            {
                SetValue(OkButtonTextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the cancel button text.
        /// </summary>
        /// <value>The cancel button text.</value>
        public string CancelButtonText
        {
            get
            {
                return (string)GetValue(CancelButtonTextProperty);
            }

            set
            {
                SetValue(CancelButtonTextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the yes button text.
        /// </summary>
        /// <value>The yes button text.</value>
        public string YesButtonText
        {
            get
            {
                return (string)GetValue(YesButtonTextProperty);
            }

            set
            {
                SetValue(YesButtonTextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the no button text.
        /// </summary>
        /// <value>The no button text.</value>
        public string NoButtonText
        {
            get
            {
                return (string)GetValue(NoButtonTextProperty);
            }

            set
            {
                SetValue(NoButtonTextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the title string for the message box.
        /// </summary>
        /// <value>The title string for the message box.</value>
        public static string DefaultTitle { get; set; }

        /// <summary>
        /// Gets or sets the default icon to be shown all the MessageBoxes.
        /// </summary>
        /// <value>The default icon.</value>
        public static ImageSource DefaultIcon { get; set; }

        /// <summary>
        ///  Gets or sets the custom text for "OK" button in the message box.
        /// </summary>
        /// <value>Custom text to be used for OK button</value>
        public static string OkText { get; set; }

        /// <summary>
        /// Gets or sets the custom text for "Cancel" button in the message box.
        /// </summary>
        /// <value>Custom text to be used for CANCEL button</value>
        public static string CancelText { get; set; }

        /// <summary>
        /// Gets or sets the custom text for "Yes" button in the message box.
        /// </summary>
        /// <value>Custom text to be used for Yes button</value>
        public static string YesText { get; set; }

        /// <summary>
        /// Gets or sets the custom text for "No" button in the message box.
        /// </summary>
        /// <value>Custom text to be used for No button</value>
        public static string NoText { get; set; }
        #endregion

        /// <summary>
        /// Shows the message box with the default constructor.
        /// </summary>
        /// <param name="heading">The heading.</param>
        /// <param name="text">The text.</param>
        /// <param name="hyperlinkText">The hyperlink text.</param>
        /// <param name="hyperLinkUri">The hyper link URI.</param>
        /// <param name="button">The button.</param>
        /// <param name="icon">The icon.</param>
        /// <returns>MessageBoxResult</returns>
        public static MessageBoxResult ShowMessageWithLink(string heading, string text, string hyperlinkText, string hyperLinkUri, MessageBoxButton button, MessageBoxImage icon)
        {
            Torritix_MessageBoxWithLink msgBox = new Torritix_MessageBoxWithLink();

            // With a default title "App" and heading "Warning", the window title becomes "App -
            // Warning". With the empty default title it is just "Warning".
            if (!string.IsNullOrEmpty(msgBox.Title))
            {
                msgBox.Title = msgBox.Title + " - " + heading;
            }
            else
            {
                msgBox.Title = heading;
            }

            msgBox.IsHyperLink = true;
            //represents the hyperlink content
            msgBox.HyperLinkText = hyperlinkText;
            //represents the url 
            msgBox.MessageHyperLink = hyperLinkUri;
            //message description
            msgBox.Message = text;
            //title for the messagebox
            msgBox.Heading = heading;
            // Regardless of the button argument, this makes OK visible and the default and cancel
            // button.
            msgBox.MessageBoxWithCloseButton = button;
            msgBox.MessageBoxImage = icon;
            // None leaves the IsDefault flags set by the line above, so OK stays the default
            // button.
            msgBox.DefaultResult = MessageBoxResult.None;
            // Equal minimum, maximum and actual values fix the dialog at DefaultSize. Text must
            // fit within 400 by 200.
            msgBox.MinWidth = DefaultSize.Width;
            msgBox.MaxWidth = DefaultSize.Width;
            msgBox.Width = DefaultSize.Width;
            msgBox.MinHeight = DefaultSize.Height;
            msgBox.MaxHeight = DefaultSize.Height;
            msgBox.Height = DefaultSize.Height;
            msgBox.Topmost = false;
            msgBox.ShowDialog(string.Empty);

            // None if the dialog was closed without a button's Click handler setting a result.
            return msgBox.MessageBoxResult;
        }

        #region Click event handlers

        /// <summary>
        /// Handles the Click event of the cancelButton control.
        /// Sets the message box result based on the button clicked
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult = MessageBoxResult.Cancel;
            // Marks the routed Click as handled so elements higher in the tree do not also act on
            // it.
            e.Handled = true;
        }

        /// <summary>
        /// Handles the Click event of the noButton control.
        /// Sets the message box result based on the button clicked
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void No_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult = MessageBoxResult.No;
            e.Handled = true;
        }

        /// <summary>
        /// Handles the Click event of the okButton control.
        /// Sets the message box result based on the button clicked
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult = MessageBoxResult.OK;
            e.Handled = true;
        }

        /// <summary>
        /// Handles the Click event of the yesButton control.
        /// Sets the message box result based on the button clicked
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult = MessageBoxResult.Yes;
            e.Handled = true;
        }

        /// <summary>
        /// Event to handle Request Navigate Event in the hyper link, when user clicks on the specified hyper link
        /// </summary>
        /// <param name="sender">sender Object</param>
        /// <param name="e">Request Navigate Event Arguments</param>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Starts the registry-derived browser executable with the absolute URI as its
                // argument. If GetDefaultBrowserPath returns an empty string, Process.Start
                // throws. The catch only traces, so the click has no visible effect.
                Process.Start(GetDefaultBrowserPath(), e.Uri.AbsoluteUri);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Exception Occurred while trying to navigate to the specified URL: '{0}'. Exception: '{1}'", e.Uri.AbsoluteUri, ex), "Exception");
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets path of the user's default web browser.
        /// </summary>
        /// <returns>
        /// Path of user's default web browser
        /// </returns>
        public static string GetDefaultBrowserPath()
        {
            string browser = string.Empty;
            // Registry key names are case-insensitive, so these upper-case paths match the usual
            // mixed-case keys.
            string httpKeyPath = @"SOFTWARE\MICROSOFT\WINDOWS\SHELL\ASSOCIATIONS\URLASSOCIATIONS\HTTP";
            // "$BROWSER$" is replaced by the ProgId. For example, ProgId "ExampleHTML" gives
            // "ExampleHTML\SHELL\OPEN\COMMAND" under HKEY_CLASSES_ROOT.
            string browserPath = "$BROWSER$\\SHELL\\OPEN\\COMMAND";
            RegistryKey key = null;

            // Lookup order: first the per-user UserChoice ProgId, resolved through
            // HKEY_CLASSES_ROOT. If UserChoice is missing, try HTTP\SHELL\OPEN\COMMAND. If that is
            // also missing, use the per-user HTTP association key itself. A missing key or value
            // throws inside this try.
            try
            {
                key = Registry.CurrentUser.OpenSubKey(httpKeyPath + "\\USERCHOICE", false);

                if (key == null)
                {
                    key = Registry.ClassesRoot.OpenSubKey(@"HTTP\SHELL\OPEN\COMMAND", false);

                    if (key == null)
                    {
                        key = Registry.CurrentUser.OpenSubKey(httpKeyPath, false);
                    }

                    // trim off quotes
                    string userChoiceValue = key.GetValue(null) as string;
                    key.Close();
                    // The default value of whichever fallback key was opened is parsed as a quoted
                    // command line.
                    return BrowserKeyPath(userChoiceValue);
                }

                // ProgId names the handler class the user chose. A missing value makes ToString
                // throw, and the method returns an empty string.
                browser = key.GetValue("ProgId").ToString();
                key.Close();

                string browserPathKey = browserPath.Replace("$BROWSER$", browser);

                key = Registry.ClassesRoot.OpenSubKey(browserPathKey, false);
                string defaultBrowserValue = key.GetValue(null) as string;
                key.Close();
                return BrowserKeyPath(defaultBrowserValue);
            }
            catch (Exception ex)
            {
                // Every failure ends here with an empty string, including a missing key and an
                // unquoted command.
                Trace.WriteLine("Exception Occurred. Details: " + ex);
                return string.Empty;
            }
        }

        /// <summary>Splits the specified key path.</summary>
        /// <param name="keyPath">The string to trim and return.</param>
        /// <returns>Indicates path of the Command, which to be executed.</returns>
        private static string BrowserKeyPath(string keyPath)
        {
            // Returns the text between the first pair of double quotes. For example,
            // "C:\Apps\b.exe" -- "%1" gives C:\Apps\b.exe. An unquoted command has no element 1
            // and throws IndexOutOfRangeException, and a null input throws NullReferenceException.
            // GetDefaultBrowserPath's catch turns both into an empty string.
            return keyPath.Split('"')[1];
        }
        #endregion
    }
}
