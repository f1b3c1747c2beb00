namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// The customize dialog of the update view: the user picks the updates to install.
    /// </summary>
    public partial class CustomizeView
    {
        /// <summary>
        /// Creates the dialog.
        /// </summary>
        public CustomizeView()
        {
            InitializeComponent();
        }
    }
}
