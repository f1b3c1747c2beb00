using System;
using System.ServiceModel;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.ServiceShell.Core.Channels.WCFServiceModel;
using Torritix.Obviria.ServiceShell.Core.Configuration;
using Torritix.Obviria.ShellTest;
using Xunit;

namespace Torritix.Obviria.ServiceShell.Tests
{
    /// <summary>
    /// The service shell as it runs: started under mono-service, it scans its Service folder, registers the signed
    /// module, refuses the unsigned one, serves the module to clients through ServiceFactoryPool and stops (checked
    /// when the fixture ends).
    /// </summary>
    public sealed class ServiceShellTests : IClassFixture<ServiceShellFixture>
    {
        private readonly ServiceShellFixture _Fixture;

        public ServiceShellTests(ServiceShellFixture fixture)
        {
            this._Fixture = fixture;
        }

        [Fact]
        public void Client_reaches_the_module_service_in_its_own_domain()
        {
            string reply;
            using (ServiceFactoryPool.Get(ServiceShellFixture.ModuleName).Create<IShellTestEcho>(out var echo))
            {
                reply = echo.Echo("ping");
            }

            Assert.StartsWith("ping from " + ServiceShellFixture.ModuleName + " (", reply);
            Assert.Contains("'" + this._Fixture.UnsignedModule + "' cannot be registered because the signature is not valid", this._Fixture.ReadLog());
            Assert.Equal(ServiceStateMonitor.ServiceStates.Starting, StateMonitorFactory.CreateClientInstance().CurrentServiceState);
        }

        [Fact]
        public void Unknown_module_is_not_found()
        {
            Assert.Throws<EndpointNotFoundException>(() =>
                ServiceFactoryPool.Get("Missing.Principal").Create<IShellTestEcho>(out var echo));
        }

        [Theory]
        [InlineData("signed", true)]
        [InlineData("unsigned", false)]
        [InlineData("tampered", false)]
        public void Register_loads_only_modules_with_a_valid_Torritix_signature(string which, bool registered)
        {
            string path = which == "signed" ? this._Fixture.SignedCopy
                : which == "unsigned" ? this._Fixture.UnsignedModule
                : this._Fixture.TamperedModule;

            BindingEndpoint endpoint = BindingEndpointFactory.Create(ServiceFactory.ModuleContainerEndpointName, null, null);
            ChannelFactory<IModuleContainer> factory = new ChannelFactory<IModuleContainer>(endpoint.Binding, endpoint.EndpointAddress);
            try
            {
                IModuleContainer moduleContainer = factory.CreateChannel();
                ServiceFactoryDescriptor descriptor = moduleContainer.Register(path, autoUnregister: false);

                Assert.Equal(registered, descriptor != null);
                if (descriptor != null)
                {
                    Assert.Equal(ServiceShellFixture.ModuleName, descriptor.ModuleName);
                    Assert.True(moduleContainer.Unregister(descriptor.Token));
                }
            }
            finally
            {
                factory.Abort();
            }
        }
    }
}
