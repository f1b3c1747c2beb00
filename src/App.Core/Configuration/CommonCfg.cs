/*
 * Holds shared settings: the global config file name plus support and privacy web addresses, each
 * exposed as a ConfigValue<string> built from a string literal.
 */
using Torritix.Obviria.Configuration;

namespace Torritix.App.Core.Configuration
{
    public static class CommonCfg
    {
        /// <summary>
        /// The Global CFG filename
        /// </summary>
        public const string GLOBAL_CFG_FILENAME = "Global.cfg";

        /// <summary>
        /// Format template: {0} fills the driverId query value, while {2} and then {1} fill path
        /// segments, so callers must pass arguments in that order.
        /// </summary>
        public static ConfigValue<string> TorritixSupportInfoUrl => "https://www.vendor.example/support/home/{2}/{1}/19/Drivers/DriversDetails?driverId={0}";
        public static ConfigValue<string> TorritixPrivacyStatementUrl => "https://www.vendor.example/privacy";
    }
}
