using System;
using Torritix.Obviria.ServiceShell.Configuration;
using Xunit;

namespace Torritix.Obviria.Tests.Configuration
{
    /// <summary>One AppDomain of the service after <see cref="ConfigureConfiguration.Default"/>.</summary>
    public sealed class ServiceDomain : MarshalByRefObject
    {
        public ServiceDomain()
        {
            ConfigureConfiguration.Default();
        }

        public string BindingMode => CommonCfg.BindingMode.ToString();

        public string LastServiceStartVersion
        {
            get => ServiceCfg.LastServiceStartVersion;
            set => ServiceCfg.LastServiceStartVersion = value;
        }
    }

    public class ServiceConfigurationTests
    {
        [Fact]
        public void TheServiceUsesTcpUnderMonoAndKeepsItsStartVersionAcrossRestarts()
        {
            var version = new Version(1, 2, new Random().Next(1000)).ToString();

            using (var firstStart = new FreshDomain<ServiceDomain>())
            {
                Assert.Equal(Type.GetType("Mono.Runtime") != null ? "Tcp" : "NamedPipe", firstStart.Instance.BindingMode);
                firstStart.Instance.LastServiceStartVersion = version;
            }

            using (var secondStart = new FreshDomain<ServiceDomain>())
            {
                Assert.Equal(version, secondStart.Instance.LastServiceStartVersion);
            }
        }
    }
}
