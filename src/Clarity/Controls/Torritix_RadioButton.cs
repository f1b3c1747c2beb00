using System.Windows.Controls;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The application's radio button.
    /// It keeps the look and behaviour of the WPF <see cref="RadioButton"/> (the theme style of its base class).
    /// </summary>
    public class Torritix_RadioButton : RadioButton
    {
    }
}
