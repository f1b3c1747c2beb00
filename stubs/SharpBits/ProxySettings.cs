// Stand-in for SharpBITS.Base's ProxySettings (IBackgroundCopyJob::SetProxySettings): how a job reaches servers.
namespace SharpBits.Base
{
    /// <summary>
    /// The proxy settings of a BITS job.
    /// </summary>
    public class ProxySettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProxySettings"/> class.
        /// </summary>
        /// <param name="proxyUsage">Whether to use the proxy list or no proxy.</param>
        /// <param name="proxyList">Space or semicolon separated proxies ("host:port"), for <see cref="ProxyUsage.Override"/>.</param>
        /// <param name="proxyBypass">Space or semicolon separated hosts reached without the proxy.</param>
        public ProxySettings(ProxyUsage proxyUsage, string proxyList, string proxyBypass)
        {
            ProxyUsage = proxyUsage;
            ProxyList = proxyList;
            ProxyBypass = proxyBypass;
        }

        /// <summary>
        /// Gets whether the job uses the proxy list or no proxy.
        /// </summary>
        public ProxyUsage ProxyUsage { get; }

        /// <summary>
        /// Gets the proxies the job uses.
        /// </summary>
        public string ProxyList { get; }

        /// <summary>
        /// Gets the hosts the job reaches without the proxy.
        /// </summary>
        public string ProxyBypass { get; }
    }
}
