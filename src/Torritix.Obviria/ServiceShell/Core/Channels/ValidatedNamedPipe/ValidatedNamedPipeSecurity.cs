using System;
using System.Security.Cryptography;
using System.Threading;

namespace Torritix.Obviria.ServiceShell.Core.Channels.ValidatedNamedPipe
{
    /// <summary>
    /// The client half of the validated-channel handshake: a client process makes a secret initial sequence,
    /// hands it with its process name to each service module (<c>InitSecurity(processName, sequence)</c>, which ends
    /// in <see cref="ValidatedNamedPipeInit.InitializeCallingProcess"/>), then marks the handshake done.
    /// </summary>
    public static class ValidatedNamedPipeSecurity
    {
        private static long _Sequence;
        private static int _Initialized;

        /// <summary>
        /// Makes the process's secret initial sequence (a random positive number) and returns it, to be handed to the
        /// services. It can be made only once per process, before <see cref="Initialized"/> is set.
        /// </summary>
        public static long InitSecurity()
        {
            if (Volatile.Read(ref _Initialized) != 0)
            {
                throw new InvalidOperationException("The validated channel security is already initialized");
            }

            byte[] bytes = new byte[8];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                do
                {
                    random.GetBytes(bytes);
                    _Sequence = BitConverter.ToInt64(bytes, 0) & long.MaxValue;
                }
                while (_Sequence == 0);
            }

            return _Sequence;
        }

        /// <summary>
        /// True once the services have been handed the sequence; setting it ends the handshake: the process's copy of
        /// the sequence is cleared and no second <see cref="InitSecurity"/> is allowed.
        /// </summary>
        public static bool Initialized
        {
            get { return Volatile.Read(ref _Initialized) != 0; }
            set
            {
                Volatile.Write(ref _Initialized, value ? 1 : 0);
                if (value)
                {
                    // The services hold the sequence now; the process keeps no copy.
                    Interlocked.Exchange(ref _Sequence, 0);
                }
            }
        }
    }
}
