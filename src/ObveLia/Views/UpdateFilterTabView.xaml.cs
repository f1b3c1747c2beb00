namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// The Update Filter tab of the settings window.
    /// </summary>
    public partial class UpdateFilterTabView
    {
        /// <summary>
        /// Creates the tab.
        /// </summary>
        public UpdateFilterTabView()
        {
            InitializeComponent();
        }
    }
}
