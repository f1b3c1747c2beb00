using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.UserSettings.Configuration
{
    /// <summary>
    /// Settings for testing the service, kept beside <see cref="Settings"/> in
    /// <see cref="SettingsStorage.SettingsRegistryStorage"/>.
    /// </summary>
    public static class MiscSettings
    {
        /// <summary>
        /// Configuration handler
        /// </summary>
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(MiscSettings));

        /// <summary>
        /// Test overrides.
        /// </summary>
        public static class Test
        {
            /// <summary>
            /// Configuration handler
            /// </summary>
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Test));

            /// <summary>
            /// The system ID that the inventory reports instead of the real one; null for the real one.
            /// </summary>
            public static ConfigValue<string> TestSystemID
            {
                get { return _ConfigHandler.Get((string)null); }
            }
        }
    }
}
