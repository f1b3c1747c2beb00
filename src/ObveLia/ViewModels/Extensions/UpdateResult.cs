namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// The outcome of installing a set of updates, as the GUI reports it.
    /// </summary>
    public class UpdateResult
    {
        /// <summary>
        /// Creates the outcome of an installation.
        /// </summary>
        /// <param name="total">The number of updates that were to be installed.</param>
        /// <param name="succeeded">The number of updates installed.</param>
        /// <param name="failed">The number of updates that failed.</param>
        /// <param name="isRestartRequired">True if the system must restart to complete the installation.</param>
        public UpdateResult(int total, int succeeded, int failed, bool isRestartRequired)
        {
            Total = total;
            Succeeded = succeeded;
            Failed = failed;
            IsRestartRequired = isRestartRequired;
        }

        /// <summary>
        /// The number of updates that were to be installed.
        /// </summary>
        public int Total { get; }

        /// <summary>
        /// The number of updates installed.
        /// </summary>
        public int Succeeded { get; }

        /// <summary>
        /// The number of updates that failed.
        /// </summary>
        public int Failed { get; }

        /// <summary>
        /// True if the system must restart to complete the installation.
        /// </summary>
        public bool IsRestartRequired { get; }

        /// <summary>
        /// True if no update failed.
        /// </summary>
        public bool AllSuccessful => Failed == 0;
    }
}
