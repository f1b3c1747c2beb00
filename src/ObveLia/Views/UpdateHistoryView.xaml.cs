using System.Windows;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// The update history dialog (opened from the side bar); it loads the history from the service when it opens.
    /// </summary>
    public partial class UpdateHistoryView
    {
        /// <summary>
        /// Creates the dialog.
        /// </summary>
        public UpdateHistoryView()
        {
            InitializeComponent();
            App.Current.ViewModelLocator.UpdateHistoryViewModel.Initialize();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
