using System.Threading;
using System.Windows;

namespace Torritix.RALTARIO.Views
{
    using Torritix.Obviria.Logger;

    /// <summary>
    /// Interaction logic for SetupView.xaml
    /// </summary>
    public partial class SetupView
    {
        private readonly ILog _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetupView"/> class.
        /// </summary>
        public SetupView()
        {
            if (!GUI.Core.Windows.DesignerMode.IsEnabled)
            {
                this._logger = LogManager.GetLogger(typeof(SetupView));
            }

            this.InitializeComponent();
            // Checked once at construction, so a later change of UI culture does not flip the
            // layout. Child elements take their direction from these two.
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.header.FlowDirection = FlowDirection.RightToLeft;
                this.SetupViewGrid.FlowDirection = FlowDirection.RightToLeft;
            }
        }
    }
}
