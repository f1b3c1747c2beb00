using System.Windows;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// The activity log dialog (opened from the side bar); it shows the log again each time it opens.
    /// </summary>
    public partial class ActivityLogView
    {
        /// <summary>
        /// Creates the dialog.
        /// </summary>
        public ActivityLogView()
        {
            InitializeComponent();
            App.Current.ViewModelLocator.ActivityLogViewModel.RefreshActivityLog();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
