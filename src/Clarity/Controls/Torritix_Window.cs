using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The application's window: a WPF <see cref="Window"/> that can shade its content while a dialog it opened
    /// (a file dialog, a message box) is in front of it.
    /// </summary>
    public class Torritix_Window : Window
    {
        #region Fields

        private ShadeAdorner _shade;
        private int _shadeCount;

        #endregion

        #region Methods

        /// <summary>
        /// Lays a dark shade over the window's content and keeps input away from it until <see cref="ShadeUp"/>.
        /// Calls nest: the shade lifts when each <see cref="ShadeDown"/> has been matched by a <see cref="ShadeUp"/>.
        /// </summary>
        public void ShadeDown()
        {
            _shadeCount++;
            if (_shade != null)
            {
                return;
            }

            UIElement content = Content as UIElement;
            AdornerLayer layer = content == null ? null : AdornerLayer.GetAdornerLayer(content);
            if (layer == null)
            {
                return;
            }

            _shade = new ShadeAdorner(content);
            layer.Add(_shade);
        }

        /// <summary>
        /// Lifts the shade laid by <see cref="ShadeDown"/>.
        /// </summary>
        public void ShadeUp()
        {
            if (_shadeCount > 0)
            {
                _shadeCount--;
            }

            if (_shadeCount > 0 || _shade == null)
            {
                return;
            }

            AdornerLayer.GetAdornerLayer(_shade.AdornedElement)?.Remove(_shade);
            _shade = null;
        }

        /// <summary>
        /// Opens the window as a modal dialog in front of its owner (the application's active window when it has
        /// none), which is shaded while the dialog is open.
        /// </summary>
        /// <param name="title">The dialog's title; an empty string keeps the current <see cref="Window.Title"/>.</param>
        /// <returns>The <see cref="Window.DialogResult"/> the dialog closed with.</returns>
        public bool? ShowDialog(string title)
        {
            if (!string.IsNullOrEmpty(title))
            {
                Title = title;
            }

            if (Owner == null && Application.Current != null)
            {
                Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(window => window != this && window.IsActive);
            }

            if (Owner == null && WindowStartupLocation == WindowStartupLocation.CenterOwner)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            Torritix_Window owner = Owner as Torritix_Window;
            owner?.ShadeDown();
            try
            {
                return ShowDialog();
            }
            finally
            {
                owner?.ShadeUp();
            }
        }

        #endregion

        #region ShadeAdorner

        /// <summary>
        /// The shade: a translucent dark rectangle over the whole adorned element that takes its mouse input.
        /// </summary>
        private sealed class ShadeAdorner : Adorner
        {
            private static readonly Brush ShadeBrush = CreateShadeBrush();

            public ShadeAdorner(UIElement adornedElement)
                : base(adornedElement)
            {
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                drawingContext.DrawRectangle(ShadeBrush, null, new Rect(AdornedElement.RenderSize));
            }

            private static Brush CreateShadeBrush()
            {
                SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(0x80, 0x00, 0x00, 0x00));
                brush.Freeze();
                return brush;
            }
        }

        #endregion
    }
}
