namespace Torritix.Obviria.UserSettings.Configuration.Constants
{
    /// <summary>
    /// The manufacturers whose systems the client supports.
    /// </summary>
    public enum Manufacturer
    {
        /// <summary>Any other manufacturer.</summary>
        Unknown,

        /// <summary>Torritix.</summary>
        Torritix,

        /// <summary>Cyberel.</summary>
        Cyberel,
    }
}
