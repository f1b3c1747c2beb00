namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// The Advanced Driver Restore tab of the settings window.
    /// </summary>
    public partial class AdvancedDriverRestoreTabView
    {
        /// <summary>
        /// Creates the tab.
        /// </summary>
        public AdvancedDriverRestoreTabView()
        {
            InitializeComponent();
        }
    }
}
