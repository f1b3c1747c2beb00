/*
 * Runs proxy selection inside a fresh AppDomain whose Settings are kept in memory. Each theory
 * case writes the custom proxy settings, asks the selector for a proxy for a local URL, and
 * compares an "address|user" string, where null means no proxy was returned.
 */
using System;
using System.Net;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.ServiceShell.Proxy;
using Torritix.Obviria.Tests.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using Xunit;

namespace Torritix.Obviria.Tests.Transfer
{
    /// <summary>One service AppDomain whose <see cref="Settings"/> live in memory.</summary>
    public sealed class ProxySettingsProcess : MarshalByRefObject
    {
        public ProxySettingsProcess()
        {
            // Settings are bound to in-memory storage before any property is written, and because
            // statics are per AppDomain this binding stays inside the fresh domain.
            ConfigManager.Configure(typeof(Settings), new WriteThroughCacheViewProvider(new InMemoryStorage()), true);
        }

        public string SelectProxy(bool useDefaultProxy, string server, int? port, string userName)
        {
            Settings.General.CustomProxySettings.UseDefaultProxy = useDefaultProxy;
            Settings.General.CustomProxySettings.Server = server;
            Settings.General.CustomProxySettings.Port = port;
            // Authentication is turned on exactly when a user name is given.
            Settings.General.CustomProxySettings.UseAuthentication = userName != null;
            Settings.General.CustomProxySettings.ProxyAuthentication.UserName = userName;

            var proxy = ProxySelector.GetAutoSelectedWebProxy(new Uri("http://127.0.0.1/catalog.xml"), null);
            return proxy == null ? null : proxy.Address + "|" + (proxy.Credentials as NetworkCredential)?.UserName;
        }
    }

    public class ProxySelectorTests
    {
        [Theory]
        [InlineData(false, "proxy.example", 3128, @"corp\updater", @"http://proxy.example:3128/|corp\updater")]
        [InlineData(false, "", null, null, null)]
        [InlineData(true, "proxy.example", 3128, null, null)]
        public void SelectsTheCustomProxyFromTheSettings(bool useDefaultProxy, string server, int? port, string userName, string expected)
        {
            using (var process = new FreshDomain<ProxySettingsProcess>())
            {
                Assert.Equal(expected, process.Instance.SelectProxy(useDefaultProxy, server, port, userName));
            }
        }
    }
}
