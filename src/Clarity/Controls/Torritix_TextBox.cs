using System.Windows.Controls;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The application's text box.
    /// It keeps the look and behaviour of the WPF <see cref="TextBox"/> (the theme style of its base class).
    /// </summary>
    public class Torritix_TextBox : TextBox
    {
    }
}
