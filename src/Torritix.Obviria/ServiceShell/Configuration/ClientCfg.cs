namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// The settings of a client application kept in its own Client.cfg file. No setting is read from it yet; the
    /// GUI configures it so that its settings file exists beside Global.cfg.
    /// </summary>
    public static class ClientCfg
    {
    }
}
