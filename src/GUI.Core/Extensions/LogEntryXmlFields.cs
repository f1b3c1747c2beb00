namespace Torritix.GUI.Core.Extensions
{
    /// <summary>
    /// Constant strings used to create the log make up strings.
    /// </summary>
    public static class LogEntryXmlFields
    {
        /// <summary>
        /// These are the element and attribute names of the XML log markup. Changing a value
        /// changes the markup, so code matching the old names no longer finds them.
        /// </summary>
        public const string LOG_ENTRIES = "LogEntries";//Constant root node element.

        public const string LOG_VERSION = "version";
        public const string APP_NAME = "appname";
        public const string APP_VERSION = "appversion";

        //Log entry
        public const string LOG_ENTRY = "LogEntry"; //Constant element name.

        public const string LEVEL = "level";
        public const string TIME_STAMP = "timestamp";
        public const string SOURCE = "source";
        public const string MESSAGE = "message";
        public const string TRACE = "trace";
        public const string DATA = "data";
    }
}
