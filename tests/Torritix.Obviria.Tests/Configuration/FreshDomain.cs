using System;
using System.IO;

namespace Torritix.Obviria.Tests.Configuration
{
    /// <summary>
    /// Runs <typeparamref name="T"/> in an AppDomain of its own, so that the static settings classes start
    /// unconfigured there, as in a new process. The registry of Mono lives under a temporary folder.
    /// </summary>
    internal sealed class FreshDomain<T> : IDisposable where T : MarshalByRefObject
    {
        private readonly AppDomain _Domain;

        public FreshDomain()
        {
            SetUpMonoRegistry();
            _Domain = AppDomain.CreateDomain("Fresh-" + Guid.NewGuid(), null, AppDomain.CurrentDomain.SetupInformation);
            Instance = (T)_Domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        public T Instance { get; }

        public void Dispose()
        {
            AppDomain.Unload(_Domain);
        }

        private static void SetUpMonoRegistry()
        {
            lock (typeof(FreshDomain<>))
            {
                if (Type.GetType("Mono.Runtime") != null && Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                {
                    var path = Path.Combine(Path.GetTempPath(), "torritix-registry-" + Guid.NewGuid());
                    Directory.CreateDirectory(path);
                    Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", path);
                }
            }
        }
    }
}
