using System.ServiceModel.Channels;

namespace Torritix.Obviria.ServiceShell.Core.Configuration
{
    /// <summary>
    /// A WCF binding and the endpoint address to use it with.
    /// </summary>
    public sealed class BindingEndpoint
    {
        /// <summary>Creates the pair.</summary>
        public BindingEndpoint(Binding binding, string endpointAddress)
        {
            this.Binding = binding;
            this.EndpointAddress = endpointAddress;
        }

        /// <summary>The binding.</summary>
        public Binding Binding { get; }

        /// <summary>The endpoint address (net.pipe or net.tcp URI).</summary>
        public string EndpointAddress { get; }
    }
}
