using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The header strip of a <see cref="Torritix_Window"/>: it shows the window's title and, when
    /// <see cref="HasClose"/> is set, a button that closes the window. Its look is in Themes/Generic.xaml.
    /// </summary>
    [TemplatePart(Name = CloseButtonPartName, Type = typeof(ButtonBase))]
    public class Torritix_WindowHeader : Control
    {
        #region Fields

        private const string CloseButtonPartName = "PART_CloseButton";

        /// <summary>
        /// Identifies the <see cref="HasClose"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HasCloseProperty =
            DependencyProperty.Register("HasClose", typeof(bool), typeof(Torritix_WindowHeader), new FrameworkPropertyMetadata(false));

        private ButtonBase _closeButton;

        #endregion

        #region Constructor

        static Torritix_WindowHeader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Torritix_WindowHeader), new FrameworkPropertyMetadata(typeof(Torritix_WindowHeader)));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the header shows a button that closes the window.
        /// </summary>
        public bool HasClose
        {
            get { return (bool)GetValue(HasCloseProperty); }
            set { SetValue(HasCloseProperty, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Hooks the close button of the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (_closeButton != null)
            {
                _closeButton.Click -= CloseButton_Click;
            }

            base.OnApplyTemplate();

            _closeButton = GetTemplateChild(CloseButtonPartName) as ButtonBase;
            if (_closeButton != null)
            {
                _closeButton.Click += CloseButton_Click;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
            e.Handled = true;
        }

        #endregion
    }
}
