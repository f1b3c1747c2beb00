using System;
using System.Collections.Concurrent;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.ServiceShell.Core.Channels.ValidatedNamedPipe
{
    /// <summary>
    /// The service half of the validated-channel handshake, kept by each service module: the client processes that
    /// made themselves known with their secret initial sequence.
    /// </summary>
    public static class ValidatedNamedPipeInit
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ValidatedNamedPipeInit));

        private static readonly ConcurrentDictionary<string, long> _InitialSequences =
            new ConcurrentDictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Registers the calling process with its initial sequence. A process that is registered already keeps its
        /// first sequence: a second handshake under the same name is refused.
        /// </summary>
        /// <param name="mainModuleName">The calling process's main module name.</param>
        /// <param name="initialSequence">The secret initial sequence the process made.</param>
        /// <returns>True when the process is registered by this call.</returns>
        public static bool InitializeCallingProcess(string mainModuleName, long initialSequence)
        {
            if (string.IsNullOrWhiteSpace(mainModuleName) || (initialSequence <= 0))
            {
                _Logger.Warn($"Invalid validated channel initialization from '{mainModuleName}'");
                return false;
            }

            if (_InitialSequences.TryAdd(mainModuleName, initialSequence))
            {
                _Logger.Info($"Validated channel initialized for '{mainModuleName}'");
                return true;
            }

            _Logger.Warn($"Validated channel already initialized for '{mainModuleName}'; the new initialization is refused");
            return false;
        }
    }
}
