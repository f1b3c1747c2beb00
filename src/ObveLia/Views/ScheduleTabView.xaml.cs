/*
 * Code-behind that only loads its XAML-defined layout through InitializeComponent; all behaviour
 * lives in the markup.
 */
using System.Windows;

namespace Torritix.RALTARIO.Views
{
    using System.Windows.Controls;
    using Torritix.Obviria.UserSettings.Configuration;

    /// <summary>
    /// Interaction logic for ScheduleTabView.xaml
    /// </summary>
    public partial class ScheduleTabView
    {
        public ScheduleTabView()
        {
            this.InitializeComponent();
        }
    }
}
