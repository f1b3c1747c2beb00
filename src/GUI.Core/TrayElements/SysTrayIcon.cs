using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Torritix.Obviria.Logger;
using NotifyIcon = System.Windows.Forms.NotifyIcon;

namespace Torritix.GUI.Core.TrayElements
{
    /// <summary>
    /// The application's icon in the notification area (a Windows Forms <see cref="NotifyIcon"/>) with a custom
    /// balloon: a WPF element shown in a popup above the notification area.
    /// </summary>
    /// <remarks>
    /// The balloon element gets the attached <c>ParentTaskbarIcon</c> property so that it can find its icon
    /// (<see cref="GetParentTaskbarIcon"/>). Before a balloon is closed the routed event <see cref="BalloonClosingEvent"/>
    /// is raised on it; a balloon that marks the event handled closes its popup itself (e.g. after a fade-out).
    /// </remarks>
    public class SysTrayIcon : FrameworkElement
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SysTrayIcon));

        private readonly NotifyIcon _NotifyIcon;
        private readonly DispatcherTimer _BalloonCloseTimer;
        private Popup _CustomBalloon;
        private bool _IsClosed;

        #region Attached property ParentTaskbarIcon

        /// <summary>
        /// Attached property that a balloon (and the elements in it) use to find the tray icon that shows it.
        /// </summary>
        public static readonly DependencyProperty ParentTaskbarIconProperty =
            DependencyProperty.RegisterAttached("ParentTaskbarIcon", typeof(SysTrayIcon), typeof(SysTrayIcon),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Gets the tray icon that shows the balloon the element belongs to.
        /// </summary>
        /// <param name="element">The balloon or an element inside it.</param>
        /// <returns>The tray icon, or null if the element is not shown by one.</returns>
        public static SysTrayIcon GetParentTaskbarIcon(DependencyObject element)
        {
            return (SysTrayIcon)element.GetValue(ParentTaskbarIconProperty);
        }

        private static void SetParentTaskbarIcon(DependencyObject element, SysTrayIcon value)
        {
            element.SetValue(ParentTaskbarIconProperty, value);
        }

        #endregion

        #region Attached routed event BalloonClosing

        /// <summary>
        /// Routed event raised on a custom balloon before it is closed.
        /// </summary>
        public static readonly RoutedEvent BalloonClosingEvent =
            EventManager.RegisterRoutedEvent("BalloonClosing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SysTrayIcon));

        /// <summary>
        /// Adds a handler for the <see cref="BalloonClosingEvent"/> attached event.
        /// </summary>
        /// <param name="element">The balloon to listen on.</param>
        /// <param name="handler">The handler; it marks the event handled to close the balloon's popup itself.</param>
        public static void AddBalloonClosingHandler(DependencyObject element, RoutedEventHandler handler)
        {
            var uiElement = element as UIElement;
            if (uiElement == null)
            {
                throw new ArgumentException("The balloon must be a UIElement.", "element");
            }

            uiElement.AddHandler(BalloonClosingEvent, handler);
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SysTrayIcon"/> class and shows the application's icon in the
        /// notification area.
        /// </summary>
        public SysTrayIcon()
        {
            _NotifyIcon = new NotifyIcon
            {
                Icon = TrayIconImage.GetApplicationIcon(),
                Visible = true
            };

            _BalloonCloseTimer = new DispatcherTimer();
            _BalloonCloseTimer.Tick += (s, e) => CloseBalloon();
        }

        /// <summary>
        /// Shows a custom balloon above the notification area, closing the balloon shown before.
        /// </summary>
        /// <param name="balloon">The element to show.</param>
        /// <param name="animation">The animation of the popup that opens.</param>
        /// <param name="timeout">Milliseconds after which the balloon closes, or null to keep it open until it is closed.</param>
        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            if (balloon == null)
            {
                throw new ArgumentNullException("balloon");
            }

            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => ShowCustomBalloon(balloon, animation, timeout));
                return;
            }

            if (_IsClosed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            CloseBalloon();

            Rect workArea = SystemParameters.WorkArea;
            var popup = new Popup
            {
                AllowsTransparency = true,
                PopupAnimation = animation,
                Placement = PlacementMode.AbsolutePoint,
                // The popup is kept on the screen, so its bottom-right corner ends at the notification area.
                HorizontalOffset = workArea.Right,
                VerticalOffset = workArea.Bottom,
                StaysOpen = true,
                Child = balloon
            };

            _CustomBalloon = popup;
            SetParentTaskbarIcon(balloon, this);
            popup.IsOpen = true;

            if (timeout.HasValue)
            {
                _BalloonCloseTimer.Interval = TimeSpan.FromMilliseconds(timeout.Value);
                _BalloonCloseTimer.Start();
            }

            _Logger.Debug("Custom balloon shown");
        }

        /// <summary>
        /// Keeps the shown balloon open: stops the timer that would close it.
        /// </summary>
        public void ResetBalloonCloseTimer()
        {
            _BalloonCloseTimer.Stop();
        }

        /// <summary>
        /// Closes the shown custom balloon. The balloon first gets the <see cref="BalloonClosingEvent"/>; if it marks
        /// the event handled it closes its popup itself, otherwise the popup is closed here.
        /// </summary>
        public void CloseBalloon()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(CloseBalloon);
                return;
            }

            _BalloonCloseTimer.Stop();

            Popup popup = _CustomBalloon;
            if (popup == null)
            {
                return;
            }

            _CustomBalloon = null;
            var balloon = popup.Child;
            var eventArgs = new RoutedEventArgs(BalloonClosingEvent, this);
            balloon?.RaiseEvent(eventArgs);

            if (!eventArgs.Handled)
            {
                popup.IsOpen = false;
                popup.Child = null;
                if (balloon != null)
                {
                    SetParentTaskbarIcon(balloon, null);
                }
            }

            _Logger.Debug("Custom balloon closed");
        }

        /// <summary>
        /// Removes the icon from the notification area. A balloon still fading out closes on its own.
        /// </summary>
        public void Close()
        {
            if (_IsClosed)
            {
                return;
            }

            _IsClosed = true;
            _BalloonCloseTimer.Stop();
            _NotifyIcon.Visible = false;
            _NotifyIcon.Dispose();
        }
    }
}
