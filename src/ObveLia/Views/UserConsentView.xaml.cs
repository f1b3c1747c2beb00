/*
 * Code-behind for a consent view that only loads its XAML.
 */
using System.Windows.Controls;

namespace Torritix.RALTARIO.Views
{
    public partial class UserConsentView : UserControl
    {

        public UserConsentView()
        {
            InitializeComponent();
        }
    }
}
