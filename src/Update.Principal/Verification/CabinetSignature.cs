using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using Torritix.Obviria.Execution;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.Update.Verification
{
    /// <summary>
    /// The Authenticode check of signed CAB files (the vendor's catalogs) under Mono, whose Authenticode reader
    /// knows only PE files: osslsigncode verifies the signature and that the signer chains to the trusted CA
    /// (the file that <see cref="VerificationProvider.TrustedCaFileSettingName"/> names); the signer must be Torritix.
    /// </summary>
    internal static class CabinetSignature
    {
        /// <summary>
        /// osslsigncode must be found by name, since only the name is given here, not a full path.
        /// </summary>
        private const string Verifier = "osslsigncode";
        private const string TorritixPublisher = "Torritix";
        private static readonly byte[] _CabinetHeader = Encoding.ASCII.GetBytes("MSCF");
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(CabinetSignature));

        /// <summary>
        /// Gets a value indicating whether this runtime needs this check (Mono).
        /// </summary>
        public static bool IsNeeded => Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// Determines whether a file is a cabinet (CAB) file.
        /// </summary>
        /// <param name="filePath">The file.</param>
        /// <returns>true if it starts with the cabinet signature.</returns>
        public static bool IsCabinet(string filePath)
        {
            var header = new byte[_CabinetHeader.Length];
            using (var stream = File.OpenRead(filePath))
            {
                // A file shorter than the four magic bytes gives false. A missing file throws from
                // OpenRead.
                return stream.Read(header, 0, header.Length) == header.Length && header.SequenceEqual(_CabinetHeader);
            }
        }

        /// <summary>
        /// Determines whether a CAB file carries a valid signature by a Torritix certificate that chains to the trusted CA.
        /// </summary>
        /// <param name="filePath">The CAB file.</param>
        /// <returns>true if it is signed by Torritix.</returns>
        public static bool IsTorritixSigned(string filePath)
        {
            // A missing or blank setting fails the check instead of running the verifier without a
            // CA file.
            string caFile = ConfigurationManager.AppSettings[VerificationProvider.TrustedCaFileSettingName];
            if (string.IsNullOrWhiteSpace(caFile))
            {
                _Logger.Error($"No trusted CA certificate file is set ('{VerificationProvider.TrustedCaFileSettingName}')");
                return false;
            }

            // A relative setting is resolved against the application folder; Path.Combine keeps a
            // rooted one as it is.
            caFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, caFile);
            var execution = ExecutionFactory.CreateExecution(Verifier, $"verify -CAfile \"{caFile}\" -in \"{filePath}\"",
                                                             doHideWindow: true, redirectOutput: true, runningPath: Path.GetDirectoryName(Path.GetFullPath(filePath)));
            // Any status other than Complete is taken as no valid chain, so the signer is never
            // read from a failed run.
            if (execution.Start() != ExecutionStatus.Complete)
            {
                _Logger.Warn($"'{filePath}' has no valid signature that chains to '{caFile}'");
                return false;
            }

            // Only the first "Subject:" line at or after the "Signer's certificate" heading
            // counts, so subject lines that appear earlier in the output are skipped. If there is
            // no heading, or no such line after it, the signer is null.
            string signer = execution.StandardExecutionOutput
                                     .Split('\n')
                                     .SkipWhile(line => !line.Contains("Signer's certificate"))
                                     .Select(line => line.Trim())
                                     .FirstOrDefault(line => line.StartsWith("Subject:", StringComparison.Ordinal));
            // This is a case-insensitive substring match on the subject line. For example,
            // "Subject: /C=US/O=Torritix/CN=Updates" passes on "O=Torritix". A subject with
            // neither "CN=Torritix" nor "O=Torritix" fails.
            bool isTorritix = signer != null &&
                              (signer.IndexOf("CN=" + TorritixPublisher, StringComparison.OrdinalIgnoreCase) >= 0 ||
                               signer.IndexOf("O=" + TorritixPublisher, StringComparison.OrdinalIgnoreCase) >= 0);
            if (!isTorritix)
            {
                // A null signer is logged as empty quotes.
                _Logger.Warn($"'{filePath}' is signed by '{signer}', which is not Torritix");
            }

            return isTorritix;
        }
    }
}
