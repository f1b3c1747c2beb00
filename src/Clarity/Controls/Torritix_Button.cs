using System.Windows.Controls;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The application's push button.
    /// It keeps the look and behaviour of the WPF <see cref="Button"/> (the theme style of its base class).
    /// </summary>
    public class Torritix_Button : Button
    {
    }
}
