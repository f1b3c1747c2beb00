using System.Windows.Controls;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The application's progress bar.
    /// It keeps the look and behaviour of the WPF <see cref="ProgressBar"/> (the theme style of its base class).
    /// </summary>
    public class Torritix_ProgressBar : ProgressBar
    {
    }
}
