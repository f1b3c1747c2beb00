using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// A <see cref="TextBlock"/> that makes its font smaller when its text is wider than the room it is given,
    /// and back up to its own font size when the room grows, so that a long single-line text (such as a
    /// system model name) stays whole.
    /// </summary>
    public class SizeResponsiveTextBlock : TextBlock
    {
        #region Fields

        /// <summary>
        /// The smallest font size the text is shrunk to; below that it is trimmed with an ellipsis.
        /// </summary>
        private const double MinimumFontSize = 8.0;

        private double _fullFontSize = double.NaN;

        #endregion

        #region Constructor

        static SizeResponsiveTextBlock()
        {
            TextProperty.OverrideMetadata(typeof(SizeResponsiveTextBlock), new FrameworkPropertyMetadata(OnTextChanged));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SizeResponsiveTextBlock"/> class.
        /// </summary>
        public SizeResponsiveTextBlock()
        {
            TextTrimming = TextTrimming.CharacterEllipsis;
            SizeChanged += (sender, e) => FitText();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fits the text again when it changes.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SizeResponsiveTextBlock textBlock = (SizeResponsiveTextBlock)d;
            if (textBlock.IsLoaded)
            {
                textBlock.FitText();
            }
        }

        /// <summary>
        /// Sets the largest font size, up to the element's own one, at which the text fits its width.
        /// </summary>
        private void FitText()
        {
            if (double.IsNaN(_fullFontSize))
            {
                _fullFontSize = FontSize;
            }

            double room = ActualWidth - Padding.Left - Padding.Right;
            if (room <= 0 || string.IsNullOrEmpty(Text))
            {
                return;
            }

            FormattedText formatted = new FormattedText(
                Text,
                CultureInfo.CurrentUICulture,
                FlowDirection,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                _fullFontSize,
                Foreground,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

            double fontSize = _fullFontSize;
            if (formatted.WidthIncludingTrailingWhitespace > room)
            {
                fontSize = Math.Max(MinimumFontSize, _fullFontSize * room / formatted.WidthIncludingTrailingWhitespace);
            }

            if (fontSize != FontSize)
            {
                SetCurrentValue(FontSizeProperty, fontSize);
            }
        }

        #endregion
    }
}
