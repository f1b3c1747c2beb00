namespace Torritix.Obviria.Transfer
{
    /// <summary>
    /// Class to hold string literals.
    /// </summary>
    internal static class Literals
    {
        /// <summary>
        /// Gets or sets name of ASIMOV.
        /// </summary>
        public static string ASIMOV_LITERAL = "Torritix_Asimov";
    }
}
