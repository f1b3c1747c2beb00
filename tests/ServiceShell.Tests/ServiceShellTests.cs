using System;
using System.ServiceModel;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.ServiceShell.Core.Channels.ValidatedNamedPipe;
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
            Assert.Contains("net.tcp://127.0.0.1:" + ServiceShellFixture.TcpBasePort + "/Torritix/ModuleContainer",
                BindingEndpointFactory.Create(ServiceFactory.ModuleContainerEndpointName, null, null).EndpointAddress);
            Assert.Contains("'" + this._Fixture.UnsignedModule + "' cannot be registered because the signature is not valid", this._Fixture.ReadLog());
            Assert.Equal(ServiceStateMonitor.ServiceStates.Starting, StateMonitorFactory.CreateClientInstance().CurrentServiceState);
        }

        [Fact]
        public void Handshake_registers_the_client_process_once()
        {
            // As ServiceInitialization.InitService does it, with the test module in place of the principals.
            long securityKey = ValidatedNamedPipeSecurity.InitSecurity();
            using (ServiceFactoryPool.Get(ServiceShellFixture.ModuleName).Create<IShellTestEcho>(out var service))
            {
                service.InitSecurity("client.exe", securityKey);
                Assert.ThrowsAny<FaultException>(() => service.InitSecurity("client.exe", securityKey + 1));
            }

            ValidatedNamedPipeSecurity.Initialized = true;

            Assert.True(securityKey > 0);
            Assert.Throws<InvalidOperationException>(() => ValidatedNamedPipeSecurity.InitSecurity());
        }

        [Fact]
        public void Unknown_module_is_not_found()
        {
            Assert.Throws<EndpointNotFoundException>(() =>
                ServiceFactoryPool.Get("Missing.Principal").Create<IShellTestEcho>(out var echo));
        }

        [Fact]
        public void Auto_registered_module_is_released_once_its_service_is_idle()
        {
            string autoCopy = System.IO.Path.Combine(this._Fixture.RootPath, "Auto.Principal.dll");
            System.IO.File.Copy(this._Fixture.SignedModule, autoCopy, true);

            BindingEndpoint endpoint = BindingEndpointFactory.Create(ServiceFactory.ModuleContainerEndpointName, null, null);
            ChannelFactory<IModuleContainer> factory = new ChannelFactory<IModuleContainer>(endpoint.Binding, endpoint.EndpointAddress);
            try
            {
                ServiceFactoryDescriptor descriptor = factory.CreateChannel().Register(autoCopy, autoUnregister: true);
                string address = descriptor.FindEndpoint(typeof(IShellTestEcho)).Address;

                ChannelFactory<IShellTestEcho> echoFactory = new ChannelFactory<IShellTestEcho>(BindingEndpointFactory.CreateBinding(null), address);
                Assert.StartsWith("auto from", echoFactory.CreateChannel().Echo("auto"));
                echoFactory.Abort();

                Assert.True(this._Fixture.WaitForLog("'" + autoCopy + "' is unregistered", TimeSpan.FromSeconds(10)));
            }
            finally
            {
                factory.Abort();
            }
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
