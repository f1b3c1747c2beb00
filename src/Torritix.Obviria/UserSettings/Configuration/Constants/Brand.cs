namespace Torritix.Obviria.UserSettings.Configuration.Constants
{
    /// <summary>
    /// The brand a client application is published under.
    /// </summary>
    public enum Brand
    {
        /// <summary>Torritix.</summary>
        Torritix,
    }
}
