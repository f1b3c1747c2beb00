namespace Torritix.RALTARIO.ViewModels.Mock
{
    using Base;

    /// <summary>
    /// Import Export of RALTARIO settings
    /// </summary>
    public sealed class ImportExportTabViewModel : ImportExportTabViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the ImportExportTabViewModel class.
        /// </summary>
        public ImportExportTabViewModel()
        {
        }
    }
}
