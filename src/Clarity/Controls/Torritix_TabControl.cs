using System.Windows.Controls;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The application's tab control, holding <see cref="TabItem"/>s.
    /// It keeps the look and behaviour of the WPF <see cref="TabControl"/> (the theme style of its base class).
    /// </summary>
    public class Torritix_TabControl : TabControl
    {
    }
}
