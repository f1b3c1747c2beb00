namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// The General tab of the settings window: update source locations, download location, proxy (<see cref="proxyView"/>)
    /// and user consent.
    /// </summary>
    public partial class GeneralTabView
    {
        /// <summary>
        /// Creates the tab.
        /// </summary>
        public GeneralTabView()
        {
            InitializeComponent();
        }
    }
}
