namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// Scope of a plugin.
    /// </summary>
    internal enum PluginGroup
    {
        /// <summary>
        /// Local is 0, so default(PluginGroup) is Local.
        /// </summary>
        Local = 0,
        Global = 1,
    }
}
