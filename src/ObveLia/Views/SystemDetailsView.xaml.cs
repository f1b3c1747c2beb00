using System.Windows;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// The system details dialog (opened from the side bar after it asked the service for the inventory).
    /// </summary>
    public partial class SystemDetailsView
    {
        /// <summary>
        /// Creates the dialog.
        /// </summary>
        public SystemDetailsView()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
