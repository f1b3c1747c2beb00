using System.ComponentModel;
using System.Windows;

namespace Torritix.GUI.Core.Windows
{
    /// <summary>
    /// Tells whether the code runs inside a XAML designer rather than in the running application.
    /// </summary>
    public static class DesignerMode
    {
        private static readonly bool _IsEnabled = DesignerProperties.GetIsInDesignMode(new DependencyObject());

        /// <summary>
        /// Gets a value indicating whether the code runs inside a XAML designer.
        /// </summary>
        public static bool IsEnabled
        {
            get { return _IsEnabled; }
        }
    }
}
