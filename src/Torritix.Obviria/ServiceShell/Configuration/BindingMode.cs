namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// The WCF transport between the service and its clients (<see cref="CommonCfg.BindingMode"/>).
    /// </summary>
    public enum BindingMode
    {
        /// <summary>Named pipes (Windows).</summary>
        NamedPipe,

        /// <summary>TCP on 127.0.0.1, port <see cref="CommonCfg.TcpBasePort"/> and up (Mono: no named pipes).</summary>
        Tcp,
    }
}
