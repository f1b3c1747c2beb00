using System.Windows.Controls;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The application's check box.
    /// It keeps the look and behaviour of the WPF <see cref="CheckBox"/> (the theme style of its base class).
    /// </summary>
    public class Torritix_CheckBox : CheckBox
    {
    }
}
