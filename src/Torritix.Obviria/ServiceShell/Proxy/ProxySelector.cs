/*
 * Picks the proxy for a request to a given URI in priority order: a ProxyInfo passed in by the
 * caller, then the system default proxy as seen by the logged-on user when settings ask for it,
 * then a custom server and port from settings, else no proxy. GetAutoSelectedWebProxy runs that
 * choice and turns the result into a WebProxy, building a domain-qualified user name and
 * unprotecting the stored credential. Settings are read from Settings.General.CustomProxySettings
 * at call time.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update;
using Torritix.Obviria.UserSettings.Configuration;
using Process = System.Diagnostics.Process;

namespace Torritix.Obviria.ServiceShell.Proxy
{
    public class ProxySelector
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ProxySelector));

        public static ProxyInfo AutoSelectProxy(Uri uri, ProxyInfo proxyInfo)
        {
            if (proxyInfo != null)
            {
                // A credential with a blank user name and an empty encrypted credential counts as
                // no credential; it is cleared on the caller's own object, so the proxy is used
                // without authentication.
                if (proxyInfo.Credential != null
                    && string.IsNullOrWhiteSpace(proxyInfo.Credential.UserName)
                    && proxyInfo.Credential.EncryptedCredential == string.Empty)
                {
                    proxyInfo.Credential = null;
                }

                Logger.Info("Using proxy information from API");
                return proxyInfo;
            }

            if (Settings.General.CustomProxySettings.UseDefaultProxy)
            {
                return CreateDefaultProxy(uri);
            }
         
            // Reached only when no ProxyInfo was given and the default proxy is off; a blank
            // server means no proxy and null is returned.
            var customProxyServer = (string)Settings.General.CustomProxySettings.Server;
            if (!string.IsNullOrWhiteSpace(customProxyServer))
            {
                return CreateCustomProxy(customProxyServer);
            }          

            return null;
        }

        private static ProxyInfo CreateDefaultProxy(Uri uri)
        {
            Logger.Info("Getting default proxy...");
            try
            {
                // The first explorer process found supplies the user identity; with several
                // logged-on users, which one is used follows the order GetProcessesByName returns.
                var usersProcess = Process.GetProcessesByName("explorer").FirstOrDefault();
                if (usersProcess == null)
                {
                    Logger.Debug("Explorer.exe is not running or no user is logged on to system, bypassing proxy");
                    return null;
                }

                // Impersonating that user makes the system proxy lookup use the user's settings;
                // disposing the context ends impersonation when the block exits, including on
                // return.
                using (var impersonationContext = ImpersonationContext.From(usersProcess).Impersonate())
                {
                    var proxyUri = WebRequest.GetSystemWebProxy().GetProxy(uri);
                    if (!proxyUri.Equals(uri))
                    {
                        Logger.Info($"Default proxy [{proxyUri}]");
                        return new ProxyInfo
                        {
                            Credential = null,
                            Address = proxyUri
                        };
                    }
                    Logger.Info("No default proxy available.");
                    return null;
                }
            }
            catch (Exception x)
            {
                Logger.Debug(x.ToString());
                return null;
            }
        }

        public static ProxyInfo CreateCustomProxy(string customProxyServer)
        {
            Logger.Info("Attempting to use custom proxy");
            var customProxyPort = (int?) Settings.General.CustomProxySettings.Port;
            Uri proxyUri = null;
            Logger.Debug($"Proxy custom server = {customProxyServer}, port = {customProxyPort}");
            var result = ProxyUriUtility.MakeProxyUri(
                customProxyServer,
                customProxyPort,
                exc => Logger.Debug(exc.Message, exc),
                out proxyUri);

            // Only a null URI aborts; a URI built with any non-Success result is kept after a
            // warning.
            if (proxyUri == null)
            {
                Logger.Debug($"Attempting to create a Proxy URI failed with result = {result}");
                return null;
            }

            if (result != ProxyUriUtility.ReturnCodes.Success)
            {
                Logger.Warn($"Attempting to create a Proxy URI detected a possible problem. Result = {result}");
            }

            ProxyCredential proxyCredential = null;
            if (Settings.General.CustomProxySettings.UseAuthentication)
            {
                proxyCredential = new ProxyCredential
                {
                    UserName = (string)Settings.General.CustomProxySettings.ProxyAuthentication.UserName,
                    EncryptedCredential = (string)Settings.General.CustomProxySettings.ProxyAuthentication.Credential,
                    Domain = string.Empty
                };
            }

            return new ProxyInfo
            {
                Credential = proxyCredential,
                Address = proxyUri
            };
        }

        public static WebProxy GetAutoSelectedWebProxy(Uri uri, ProxyInfo proxyInfo)
        {
            WebProxy webProxy = null;
            // The argument is replaced by the selected proxy, which may be null, in which case the
            // method returns a null WebProxy.
            proxyInfo = AutoSelectProxy(uri, proxyInfo);

            if (proxyInfo?.Address != null)
            {
                webProxy = new WebProxy(proxyInfo.Address);
                if (proxyInfo.Credential != null)
                {
                    var userName = proxyInfo.Credential.UserName;
                    var domain = proxyInfo.Credential.Domain;
                    var userNameAndDomain = string.Empty;

                    // "CORP\alice", which splits into exactly two parts, is used as given; user
                    // "alice" with domain "CORP" becomes "CORP\alice"; a bare name stays bare.
                    // With no user name, no credentials are set and the proxy is used
                    // unauthenticated.
                    if (!string.IsNullOrWhiteSpace(userName) && userName.Split('\\').Count() == 2)
                    {
                        userNameAndDomain = userName;
                    }
                    else if (!string.IsNullOrWhiteSpace(domain) && !string.IsNullOrWhiteSpace(userName))
                    {
                        userNameAndDomain = domain + "\\" + userName;
                    }
                    else if (!string.IsNullOrWhiteSpace(userName))
                    {
                        userNameAndDomain = userName;
                    }

                    if (!string.IsNullOrWhiteSpace(userNameAndDomain))
                    {
                        // The stored credential is unprotected only here, when the
                        // NetworkCredential is built.
                        webProxy.Credentials = new NetworkCredential(userNameAndDomain, Protection.ProtectionUtil.Unprotect(proxyInfo.Credential.EncryptedCredential));
                    }
                }
            }

            return webProxy;
        }
    }
}
