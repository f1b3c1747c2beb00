using System.Windows.Controls;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The application's scrolling area.
    /// It keeps the look and behaviour of the WPF <see cref="ScrollViewer"/> (the theme style of its base class).
    /// </summary>
    public class Torritix_ScrollViewer : ScrollViewer
    {
    }
}
