/*
 * Code-behind for a dialog with header and body text. When the current UI culture reads right to
 * left, both texts are mirrored after InitializeComponent. Close_Click closes the dialog by
 * calling Close on the element named THIS.
 */
using System.Threading;
using System.Windows;

namespace Torritix.RALTARIO.Views
{
    using Clarity.Controls;

    /// <summary>
    /// Interaction logic for InvalidSystemManufacturerView.xaml
    /// </summary>
    public partial class InvalidSystemManufacturerView
    {
        public InvalidSystemManufacturerView()
        {
            this.InitializeComponent();
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.HeaderTitleText.FlowDirection = FlowDirection.RightToLeft;
                this.BodyText.FlowDirection = FlowDirection.RightToLeft;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.THIS.Close();
        }
    }
}
