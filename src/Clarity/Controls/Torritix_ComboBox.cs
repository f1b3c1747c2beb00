using System.Windows.Controls;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The application's drop-down list.
    /// It keeps the look and behaviour of the WPF <see cref="ComboBox"/> (the theme style of its base class).
    /// </summary>
    public class Torritix_ComboBox : ComboBox
    {
    }
}
