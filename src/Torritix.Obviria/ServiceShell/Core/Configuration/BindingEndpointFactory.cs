using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.ServiceShell.Core.Configuration
{
    /// <summary>
    /// Makes the bindings and endpoint addresses of the service shell and of its modules' services, in the binding
    /// mode of <see cref="CommonCfg.BindingMode"/>:
    /// named pipes (<c>net.pipe://localhost/Torritix/...</c>, Windows), or TCP without security on 127.0.0.1
    /// (<c>net.tcp://127.0.0.1:port/Torritix/...</c>, Mono, whose WCF has no named pipes). In TCP mode the shell's
    /// own endpoint listens on <see cref="CommonCfg.TcpBasePort"/> and each module endpoint on the next free port above
    /// it (Mono's TCP listeners do not share a port), which clients learn from the module's
    /// <see cref="ServiceFactoryDescriptor"/>.
    /// </summary>
    public static class BindingEndpointFactory
    {
        /// <summary>The first path segment of every endpoint address.</summary>
        public const string AddressRoot = "Torritix";

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(BindingEndpointFactory));

        /// <summary>How many ports above <see cref="CommonCfg.TcpBasePort"/> the module endpoints may take.</summary>
        public const int ModulePortRange = 200;

        // The ports handed out in this application domain whose hosts may not be open yet.
        private static readonly HashSet<int> _AssignedPorts = new HashSet<int>();

        /// <summary>
        /// Makes the binding and address of an endpoint.
        /// </summary>
        /// <param name="endpointName">The endpoint name (for example "ModuleContainer", or a contract name).</param>
        /// <param name="moduleName">The module whose service the endpoint serves; null for the shell's own endpoint.</param>
        /// <param name="configure">Adjusts the binding (timeouts); may be null.</param>
        public static BindingEndpoint Create(string endpointName, string moduleName, Action<Binding> configure)
        {
            Binding binding = CreateBinding(configure);
            string path = AddressRoot + "/" + (moduleName == null ? string.Empty : Uri.EscapeDataString(moduleName) + "/") +
                          Uri.EscapeDataString(endpointName);

            string address;
            if ((BindingMode)CommonCfg.BindingMode == BindingMode.NamedPipe)
            {
                address = "net.pipe://localhost/" + path;
            }
            else
            {
                int basePort = CommonCfg.TcpBasePort;
                int port = moduleName == null ? basePort : GetFreeLoopbackPort(basePort);
                address = $"net.tcp://{IPAddress.Loopback}:{port}/{path}";
            }

            _Logger.Debug($"Endpoint '{endpointName}' of '{moduleName ?? "ServiceShell"}' at {address}");
            return new BindingEndpoint(binding, address);
        }

        /// <summary>Makes a binding of the current binding mode (for a client that got its address elsewhere).</summary>
        /// <param name="configure">Adjusts the binding; may be null.</param>
        public static Binding CreateBinding(Action<Binding> configure)
        {
            Binding binding;
            if ((BindingMode)CommonCfg.BindingMode == BindingMode.NamedPipe)
            {
                binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport)
                {
                    MaxReceivedMessageSize = int.MaxValue,
                };
            }
            else
            {
                binding = new NetTcpBinding(SecurityMode.None)
                {
                    MaxReceivedMessageSize = int.MaxValue,
                };
            }

            configure?.Invoke(binding);
            return binding;
        }

        private static int GetFreeLoopbackPort(int basePort)
        {
            lock (_AssignedPorts)
            {
                for (int port = basePort + 1; port <= basePort + ModulePortRange; port++)
                {
                    if (_AssignedPorts.Contains(port))
                    {
                        continue;
                    }

                    TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                    try
                    {
                        listener.Start();
                    }
                    catch (SocketException)
                    {
                        continue;
                    }
                    finally
                    {
                        listener.Stop();
                    }

                    _AssignedPorts.Add(port);
                    return port;
                }
            }

            throw new InvalidOperationException(
                $"No free TCP port on {IPAddress.Loopback} between {basePort + 1} and {basePort + ModulePortRange}");
        }
    }
}
