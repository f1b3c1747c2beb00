/*
 * Decides whether a file carries a valid Authenticode signature by the expected publisher, and
 * whether a file matches an expected hash. The signature check picks a path by runtime: on
 * Windows, WinTrust.Verify checks the signature and the signer certificate is then read back from
 * the file. Under Mono, PE files go through the reflected MonoAuthenticode reader and a
 * hand-walked chain to the CA file named in app settings, and other files go to the osslsigncode
 * process. Each path returns a signer or null, and a signer must then pass the publisher-name and
 * code-signing-usage test. VerifyHash is separate: it hashes the whole file and compares the bytes
 * with the expected value, parsed from hex or Base64.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Verification
{
    /// <summary>
    /// Checks the Authenticode signature and the hashes of files.
    /// On Windows the signature is checked with WinVerifyTrust. Under Mono, which has no WinVerifyTrust, the
    /// Authenticode signature is checked by Mono.Security (PE files) or by Debian's osslsigncode (CAB files), and its
    /// signer must chain to the CA certificate named by the application setting <see cref="TrustedCaFileSettingName"/>.
    /// In both cases the signer must be a Torritix certificate with the code-signing usage.
    /// </summary>
    public static class VerificationProvider
    {
        /// <summary>
        /// The application setting (appSettings of the program's .config file) that names the CA certificate file
        /// (PEM or DER) that module signatures must chain to under Mono; relative to the program's folder.
        /// </summary>
        public const string TrustedCaFileSettingName = "Torritix.Verification.TrustedCaFile";

        /// <summary>
        /// Matched as a case-insensitive substring of the certificate's simple name, or after "O="
        /// in its subject, so any name that contains it passes.
        /// </summary>
        private const string TorritixPublisher = "Torritix";
        /// <summary>
        /// Compared against the Value of each OID in the signer's enhanced key usage extension.
        /// </summary>
        private const string CodeSigningOid = "1.3.6.1.5.5.7.3.3";

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(VerificationProvider));

        /// <summary>
        /// Evaluated once, when the class is first used; the Mono.Runtime type exists only under
        /// Mono, so a non-null result selects the Mono paths for every later call.
        /// </summary>
        private static readonly bool _IsMono = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// True when the file carries a valid Authenticode signature (its hash matches) by a trusted Torritix
        /// code-signing certificate.
        /// </summary>
        /// <param name="filePath">The signed file (DLL, EXE, CAB).</param>
        public static bool IsTorritixSigned(string filePath)
        {
            // A missing file throws rather than returning false, unlike VerifyHash, so callers
            // must handle "absent" apart from "unsigned".
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("File to verify not found", filePath);
            }

            // Both helpers log their own reason for failing and return null, so a null here needs
            // no further logging.
            X509Certificate2 signer = _IsMono ? GetMonoVerifiedSigner(filePath) : GetWindowsVerifiedSigner(filePath);
            if (signer == null)
            {
                return false;
            }

            // Applied after the signature and chain checks, so a valid signature from another
            // publisher, or from a certificate without the code-signing usage, still yields false
            // with the subject logged.
            if (!IsTorritixCodeSigningCertificate(signer))
            {
                _Logger.Warn($"'{filePath}' is signed by '{signer.Subject}', which is not a Torritix code-signing certificate");
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when the hash of the file equals <paramref name="hash"/> (hexadecimal, any case, or Base64).
        /// </summary>
        /// <param name="filePath">The file.</param>
        /// <param name="hash">The expected hash.</param>
        /// <param name="hashType">The hash algorithm.</param>
        public static bool VerifyHash(string filePath, string hash, HashType hashType)
        {
            // A null, empty or whitespace hash, or a missing file, gives false without throwing.
            if (string.IsNullOrWhiteSpace(hash) || !File.Exists(filePath))
            {
                return false;
            }

            byte[] actual;
            // The whole file is streamed through the algorithm, and both objects are disposed
            // before the comparison. An unknown HashType throws from CreateHashAlgorithm before
            // the file is opened.
            using (HashAlgorithm algorithm = CreateHashAlgorithm(hashType))
            using (FileStream stream = File.OpenRead(filePath))
            {
                actual = algorithm.ComputeHash(stream);
            }

            // Trim drops surrounding whitespace. A string that is neither hex nor Base64 parses to
            // null and gives false, and a hash of the wrong length also gives false because
            // SequenceEqual compares lengths.
            byte[] expected = ParseHash(hash.Trim());
            return (expected != null) && expected.SequenceEqual(actual);
        }

        #region Private methods

        private static HashAlgorithm CreateHashAlgorithm(HashType hashType)
        {
            switch (hashType)
            {
                case HashType.MD5:
                    return MD5.Create();
                case HashType.SHA1:
                    return SHA1.Create();
                case HashType.SHA256:
                    return SHA256.Create();
                case HashType.SHA384:
                    return SHA384.Create();
                case HashType.SHA512:
                    return SHA512.Create();
                default:
                    throw new ArgumentOutOfRangeException(nameof(hashType), hashType, "Unsupported hash type");
            }
        }

        /// <summary>
        /// Hex wins when the length is even and every character is a hex digit: "0aFF" gives 0x0A,
        /// 0xFF. A Base64 string that also fits that test, such as "abcd", is read as hex (0xAB,
        /// 0xCD), not as Base64.
        /// </summary>
        private static byte[] ParseHash(string hash)
        {
            if ((hash.Length % 2 == 0) && hash.All(Uri.IsHexDigit))
            {
                return Enumerable.Range(0, hash.Length / 2)
                    .Select(index => Convert.ToByte(hash.Substring(index * 2, 2), 16))
                    .ToArray();
            }

            // Anything else is tried as Base64; a FormatException means neither form fits, and the
            // result is null.
            try
            {
                return Convert.FromBase64String(hash);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static bool IsTorritixCodeSigningCertificate(X509Certificate2 certificate)
        {
            // Either test is enough: the simple name contains the publisher, or the subject
            // contains "O=" followed by it.
            bool isTorritix = certificate.GetNameInfo(X509NameType.SimpleName, false).IndexOf(TorritixPublisher, StringComparison.OrdinalIgnoreCase) >= 0 ||
                              certificate.Subject.IndexOf("O=" + TorritixPublisher, StringComparison.OrdinalIgnoreCase) >= 0;

            // Only the first enhanced key usage extension is read, and a certificate without one
            // fails the usage test.
            X509EnhancedKeyUsageExtension keyUsage = certificate.Extensions.OfType<X509EnhancedKeyUsageExtension>().FirstOrDefault();
            bool isCodeSigning = (keyUsage != null) && keyUsage.EnhancedKeyUsages.Cast<Oid>().Any(oid => oid.Value == CodeSigningOid);

            return isTorritix && isCodeSigning;
        }

        /// <summary>
        /// Returns the signer only when the signature matches the file and the signer chains to the
        /// configured CA within the loop's depth, with every certificate on the way inside its
        /// validity period.
        /// </summary>
        private static X509Certificate2 GetMonoVerifiedSigner(string filePath)
        {
            // Files that do not start with "MZ" go to osslsigncode, which checks the chain itself,
            // so the loop below runs for PE files only.
            if (!IsPortableExecutable(filePath))
            {
                // Mono.Security reads the Authenticode signatures of PE files only (no CAB).
                return OsslSignCode.GetVerifiedSigner(filePath, GetTrustedCaFile());
            }

            MonoAuthenticode.Result result = MonoAuthenticode.Check(filePath);
            if (result.Signer == null)
            {
                _Logger.Warn($"'{filePath}' has no Authenticode signature");
                return null;
            }

            // IsHashValid is true for reasons 0 and 6, so a root missing from Mono's store still
            // passes here; trust comes from the configured CA below.
            if (!result.IsHashValid)
            {
                _Logger.Warn($"'{filePath}' does not match its Authenticode signature (reason {result.Reason})");
                return null;
            }

            // Loaded only after the signature checks pass. A missing setting or file yields null,
            // and GetTrustedCaFile has already logged the error.
            X509Certificate2 trustedCa = LoadTrustedCa();
            if (trustedCa == null)
            {
                return null;
            }

            // Local time is compared with NotBefore and NotAfter as the certificate class exposes
            // them.
            DateTime now = DateTime.Now;
            X509Certificate2 current = result.Signer;
            // Walks up from the signer through the certificates stored with the signature, at most
            // 8 steps. Each step rejects a certificate outside its validity period, succeeds if
            // the CA issued and signed it, and otherwise moves to the stored certificate that
            // issued it.
            for (int depth = 0; depth < 8; depth++)
            {
                if ((now < current.NotBefore) || (now > current.NotAfter))
                {
                    _Logger.Warn($"'{filePath}': certificate '{current.Subject}' is not valid now");
                    return null;
                }

                // A matching issuer name is not enough: the signature must also verify with the
                // CA's key. Example: signer, then intermediate, then CA takes two passes; the
                // first moves to the intermediate, and the second finds it signed by the CA.
                if ((current.Issuer == trustedCa.Subject) && MonoAuthenticode.IsSignedBy(current, trustedCa))
                {
                    return result.Signer;
                }

                // Excluding the same thumbprint keeps a self-issued certificate from being picked
                // as its own issuer and looping until the depth runs out.
                X509Certificate2 issuer = result.Chain.FirstOrDefault(item =>
                    (item.Subject == current.Issuer) && (item.Thumbprint != current.Thumbprint) && MonoAuthenticode.IsSignedBy(current, item));
                // When no stored certificate issued the current one, the walk ends and falls
                // through to the warning.
                if (issuer == null)
                {
                    break;
                }

                current = issuer;
            }

            _Logger.Warn($"'{filePath}': the signer '{result.Signer.Subject}' does not chain to the trusted CA '{trustedCa.Subject}'");
            return null;
        }

        /// <summary>
        /// Only the first two bytes are read: "MZ" marks a PE file, and anything else, CAB
        /// included, is not PE. An empty file reads -1 and gives false.
        /// </summary>
        private static bool IsPortableExecutable(string filePath)
        {
            using (FileStream stream = File.OpenRead(filePath))
            {
                return (stream.ReadByte() == 'M') && (stream.ReadByte() == 'Z');
            }
        }

        /// <summary>
        /// Used by both Mono paths; a null result makes each of them return null.
        /// </summary>
        private static string GetTrustedCaFile()
        {
            string caFile = ConfigurationManager.AppSettings[TrustedCaFileSettingName];
            if (string.IsNullOrWhiteSpace(caFile))
            {
                _Logger.Error($"No trusted CA certificate file is set ('{TrustedCaFileSettingName}')");
                return null;
            }

            // A relative setting is resolved against the program's folder; an absolute one is
            // kept, because Path.Combine returns the second argument when it is rooted.
            caFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, caFile);
            if (!File.Exists(caFile))
            {
                _Logger.Error($"The trusted CA certificate file '{caFile}' does not exist");
                return null;
            }

            return caFile;
        }

        private static X509Certificate2 LoadTrustedCa()
        {
            string caFile = GetTrustedCaFile();
            if (caFile == null)
            {
                return null;
            }

            // The file is read as ASCII to look for a PEM block; when the begin marker is absent,
            // the raw bytes are taken as DER.
            byte[] data = File.ReadAllBytes(caFile);
            string text = System.Text.Encoding.ASCII.GetString(data);
            const string begin = "-----BEGIN CERTIFICATE-----";
            const string end = "-----END CERTIFICATE-----";
            int beginIndex = text.IndexOf(begin, StringComparison.Ordinal);
            if (beginIndex >= 0)
            {
                int endIndex = text.IndexOf(end, beginIndex, StringComparison.Ordinal);
                // Only the first block between the markers is decoded; the line breaks inside it
                // are skipped by Convert.FromBase64String as whitespace.
                data = Convert.FromBase64String(text.Substring(beginIndex + begin.Length, endIndex - beginIndex - begin.Length));
            }

            return new X509Certificate2(data);
        }

        /// <summary>
        /// The signer certificate is read from the file only after WinVerifyTrust accepts it, so
        /// null means unsigned or not trusted by Windows.
        /// </summary>
        private static X509Certificate2 GetWindowsVerifiedSigner(string filePath)
        {
            if (!WinTrust.Verify(filePath))
            {
                _Logger.Warn($"'{filePath}' has no valid trusted Authenticode signature");
                return null;
            }

            return new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
        }

        #endregion Private methods

        #region Mono Authenticode

        /// <summary>Mono.Security's Authenticode reader, reached by reflection so that Windows never loads it.</summary>
        private static class MonoAuthenticode
        {
            /// <summary>
            /// Appended to the type names so that Type.GetType loads them from that Mono.Security
            /// assembly; with throwOnError set, a missing assembly throws.
            /// </summary>
            private const string MonoSecurity = ", Mono.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756";

            // AuthenticodeDeformatter.Reason: 0 valid and trusted, 6 valid but the root is not in Mono's store.
            private const int ReasonValid = 0;
            /// <summary>
            /// Counted as a matching hash because trust is checked against the configured CA, not
            /// against Mono's store.
            /// </summary>
            private const int ReasonUntrustedRoot = 6;

            /// <summary>
            /// Filled by Check: Reason as the deformatter reports it, Signer null when the file has
            /// no signature, Chain empty unless the deformatter exposes certificates.
            /// </summary>
            public sealed class Result
            {
                public int Reason;
                public bool IsHashValid;
                public X509Certificate2 Signer;
                public X509Certificate2[] Chain = new X509Certificate2[0];
            }

            public static Result Check(string filePath)
            {
                Type deformatterType = Type.GetType("Mono.Security.Authenticode.AuthenticodeDeformatter" + MonoSecurity, true);
                // The constructor takes the file path, and the properties read below report its
                // outcome.
                object deformatter = Activator.CreateInstance(deformatterType, filePath);

                Result result = new Result();
                result.Reason = (int)deformatterType.GetProperty("Reason").GetValue(deformatter);
                result.IsHashValid = (result.Reason == ReasonValid) || (result.Reason == ReasonUntrustedRoot);

                object signer = deformatterType.GetProperty("SigningCertificate").GetValue(deformatter);
                if (signer != null)
                {
                    result.Signer = ToCertificate2(signer);
                }

                if (deformatterType.GetProperty("Certificates").GetValue(deformatter) is System.Collections.IEnumerable certificates)
                {
                    // Each Mono certificate is rebuilt from its raw DER bytes, so the chain walk
                    // works on the framework's certificate type.
                    result.Chain = certificates.Cast<object>().Select(ToCertificate2).ToArray();
                }

                return result;
            }

            /// <summary>True when the signature of <paramref name="certificate"/> verifies with the key of <paramref name="issuer"/>.</summary>
            public static bool IsSignedBy(X509Certificate2 certificate, X509Certificate2 issuer)
            {
                Type certificateType = Type.GetType("Mono.Security.X509.X509Certificate" + MonoSecurity, true);
                object monoCertificate = Activator.CreateInstance(certificateType, certificate.RawData);
                // The RSA key is preferred, with PublicKey.Key as the fallback; the Mono copy of
                // the certificate then verifies its own signature with that key.
                AsymmetricAlgorithm key = issuer.GetRSAPublicKey() ?? issuer.PublicKey.Key;
                return (bool)certificateType.GetMethod("VerifySignature", new[] { typeof(AsymmetricAlgorithm) })
                    .Invoke(monoCertificate, new object[] { key });
            }

            private static X509Certificate2 ToCertificate2(object monoCertificate)
            {
                return new X509Certificate2((byte[])monoCertificate.GetType().GetProperty("RawData").GetValue(monoCertificate));
            }
        }

        #endregion Mono Authenticode

        #region osslsigncode

        /// <summary>
        /// Debian's osslsigncode, for the signed files that are not PE files (CAB): it checks the signature, the
        /// file digest and the chain to the trusted CA; the signer comes from the extracted PKCS#7 signature.
        /// </summary>
        private static class OsslSignCode
        {
            /// <summary>
            /// A null CA file, from a missing setting or an absent file, returns null before any
            /// process runs.
            /// </summary>
            public static X509Certificate2 GetVerifiedSigner(string filePath, string caFile)
            {
                if (caFile == null)
                {
                    return null;
                }

                // A non-zero exit code from verify means the signature, the digest or the chain to
                // the CA failed; only a success goes on to extract the signature.
                if (Run($"verify -CAfile \"{caFile}\" -in \"{filePath}\"") != 0)
                {
                    _Logger.Warn($"'{filePath}' has no valid Authenticode signature chaining to '{caFile}'");
                    return null;
                }

                // GetTempFileName creates an empty file, which is deleted at once so that
                // extract-signature writes a fresh one; the finally block deletes the output
                // whether or not extraction succeeds.
                string signatureFile = Path.GetTempFileName();
                try
                {
                    File.Delete(signatureFile);
                    if (Run($"extract-signature -in \"{filePath}\" -out \"{signatureFile}\"") != 0)
                    {
                        return null;
                    }

                    SignedCms signedCms = new SignedCms();
                    signedCms.Decode(File.ReadAllBytes(signatureFile));
                    // Only the first signer's certificate is taken from the decoded PKCS#7 data;
                    // with no signers the result is null.
                    return signedCms.SignerInfos.Count > 0 ? signedCms.SignerInfos[0].Certificate : null;
                }
                finally
                {
                    File.Delete(signatureFile);
                }
            }

            /// <summary>
            /// Returns only the tool's exit code; its output is read and discarded.
            /// </summary>
            private static int Run(string arguments)
            {
                ProcessStartInfo startInfo = new ProcessStartInfo("osslsigncode", arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };

                using (Process process = Process.Start(startInfo))
                {
                    // Both redirected streams are drained so that the child process can finish
                    // writing before WaitForExit.
                    process.StandardOutput.ReadToEnd();
                    process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
        }

        #endregion osslsigncode

        #region Windows WinVerifyTrust

        private static class WinTrust
        {
            /// <summary>
            /// The action ID passed to WinVerifyTrust for the generic Authenticode check.
            /// </summary>
            private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

            /// <summary>
            /// Sequential layout matches the native WINTRUST_FILE_INFO; StructSize is taken from
            /// the marshalled size.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            private sealed class WinTrustFileInfo
            {
                public uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
                public string FilePath;
                public IntPtr FileHandle = IntPtr.Zero;
                public IntPtr KnownSubject = IntPtr.Zero;
            }

            /// <summary>
            /// The field order must match the native WINTRUST_DATA, because the struct is
            /// marshalled field by field.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            private sealed class WinTrustData
            {
                public uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
                public IntPtr PolicyCallbackData = IntPtr.Zero;
                public IntPtr SIPClientData = IntPtr.Zero;
                public uint UIChoice = 2;            // WTD_UI_NONE
                /// <summary>
                /// Revocation is not checked, and ProvFlags limits URL retrieval to the cache.
                /// </summary>
                public uint RevocationChecks = 0;    // WTD_REVOKE_NONE
                public uint UnionChoice = 1;         // WTD_CHOICE_FILE
                public IntPtr FileInfoPtr;
                public uint StateAction = 0;         // WTD_STATEACTION_IGNORE
                public IntPtr StateData = IntPtr.Zero;
                public string URLReference = null;
                public uint ProvFlags = 0x00000010;  // WTD_CACHE_ONLY_URL_RETRIEVAL
                public uint UIContext = 0;
            }

            /// <summary>
            /// Returns 0 on success; any other value is a failure code and makes Verify return
            /// false.
            /// </summary>
            [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
            private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid actionId, WinTrustData data);

            public static bool Verify(string filePath)
            {
                WinTrustFileInfo fileInfo = new WinTrustFileInfo() { FilePath = filePath };
                // The file info is copied into unmanaged memory because WinTrustData holds only a
                // pointer to it.
                IntPtr fileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
                try
                {
                    Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
                    WinTrustData data = new WinTrustData() { FileInfoPtr = fileInfoPtr };
                    // The window handle of -1 and UIChoice 2 keep the check from showing any UI.
                    return WinVerifyTrust(new IntPtr(-1), WINTRUST_ACTION_GENERIC_VERIFY_V2, data) == 0;
                }
                finally
                {
                    // DestroyStructure frees the unmanaged copy of the FilePath string made by
                    // StructureToPtr, and then the block itself is freed; both run even if the
                    // call throws.
                    Marshal.DestroyStructure(fileInfoPtr, typeof(WinTrustFileInfo));
                    Marshal.FreeCoTaskMem(fileInfoPtr);
                }
            }
        }

        #endregion Windows WinVerifyTrust
    }
}
