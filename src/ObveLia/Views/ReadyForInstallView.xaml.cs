/*
 * Code-behind for a window whose header and ReadyforInstallGrid switch to right-to-left flow when
 * the current UI culture reads that way; the close button handler closes the window.
 */
using System.Threading;
using System.Windows;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for ReadyForInstallView.xaml
    /// </summary>
    public partial class ReadyForInstallView
    {
        public ReadyForInstallView()
        {
            this.InitializeComponent();
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.header.FlowDirection = FlowDirection.RightToLeft;
                this.ReadyforInstallGrid.FlowDirection = FlowDirection.RightToLeft;
            }
        }

        private void TorritixCloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
