/*
 * Code-behind for a settings window that, after loading its XAML, switches all seven tabs to
 * right-to-left flow when the current UI culture reads that way.
 */
using System.Threading;
using System.Windows;
namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView
    {
        public SettingsView()
        {
            try
            {
                this.InitializeComponent();

                if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
                {
                    // The chained assignment gives every tab the same value; any exception from
                    // InitializeComponent or these lines is swallowed, so construction itself does
                    // not throw.
                    this.GeneralTab.FlowDirection =
                    this.UpdSettingsTab.FlowDirection =
                    this.UpdFilterTab.FlowDirection =
                    this.ImportExportTab.FlowDirection =
                    this.ADRTab.FlowDirection =
                    this.BIOSTab.FlowDirection =
                    this.TPLTab.FlowDirection = FlowDirection.RightToLeft;
                }
            }
            catch
            {
                // ignored;
            }
        }
    }
}
