using System;
using System.Diagnostics;
using System.IO;
using Torritix.Obviria.Verification;
using Xunit;

namespace Torritix.Obviria.ServiceShell.Tests
{
    /// <summary>
    /// The signature check of modules, collectors, packages and catalogs, and the hash check of downloads.
    /// </summary>
    public sealed class VerificationProviderTests
    {
        private static readonly string SigningFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestSigning");

        [Theory]
        [InlineData("dll", "trusted", true)]
        [InlineData("dll", "foreign", false)]
        [InlineData("cab", "trusted", true)]
        [InlineData("cab", "foreign", false)]
        [InlineData("cab", "none", false)]
        [InlineData("cab", "tampered", false)]
        public void IsTorritixSigned_accepts_only_intact_files_signed_under_the_trusted_CA(string format, string signer, bool expected)
        {
            string folder = Path.Combine(Path.GetTempPath(), "verify-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string unsigned = Path.Combine(folder, "unsigned." + format);
                if (format == "dll")
                {
                    Run("osslsigncode", $"remove-signature -in \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ShellTest.Principal.dll")}\" -out \"{unsigned}\"");
                }
                else
                {
                    File.WriteAllText(Path.Combine(folder, "catalog.xml"), "<Manifest />");
                    Run("gcab", $"-c \"{unsigned}\" \"{Path.Combine(folder, "catalog.xml")}\"");
                }

                string file = Path.Combine(folder, "file." + format);
                string certificate = Path.Combine(SigningFolder, "TorritixCodeSigning.pem");
                string key = Path.Combine(SigningFolder, "TorritixCodeSigning.key");
                if (signer == "foreign")
                {
                    // Same subject and usage, but self-signed: not issued by the trusted CA.
                    certificate = Path.Combine(folder, "foreign.pem");
                    key = Path.Combine(folder, "foreign.key");
                    Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 30 -subj \"/CN=Torritix Inc./O=Torritix Inc.\" -addext extendedKeyUsage=codeSigning -keyout \"{key}\" -out \"{certificate}\"");
                }

                if (signer == "none")
                {
                    File.Copy(unsigned, file);
                }
                else
                {
                    Run("osslsigncode", $"sign -certs \"{certificate}\" -key \"{key}\" -h sha256 -in \"{unsigned}\" -out \"{file}\"");
                }

                if (signer == "tampered")
                {
                    byte[] bytes = File.ReadAllBytes(file);
                    int index = Array.IndexOf(bytes, (byte)'<');
                    bytes[index + 1] ^= 0x20;
                    File.WriteAllBytes(file, bytes);
                }

                Assert.Equal(expected, VerificationProvider.IsTorritixSigned(file));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Theory]
        [InlineData("c8a043f9fac0acb2e24bd33f907c93c57d08bab233584f60321250eca7da1d72", HashType.SHA256, true)]
        [InlineData("8D1E97ABA1D1481FCBAC3ABC85BF0C8A", HashType.MD5, true)]
        [InlineData("72wd2azPsHcByX/KLUFFYfoScSU=", HashType.SHA1, true)]
        [InlineData("c8a043f9fac0acb2e24bd33f907c93c57d08bab233584f60321250eca7da1d72", HashType.SHA512, false)]
        [InlineData("d8a043f9fac0acb2e24bd33f907c93c57d08bab233584f60321250eca7da1d72", HashType.SHA256, false)]
        [InlineData("", HashType.SHA256, false)]
        public void VerifyHash_accepts_only_the_file_hash_of_the_named_algorithm(string hash, HashType hashType, bool expected)
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "torritix");

                Assert.Equal(expected, VerificationProvider.VerifyHash(file, hash, hashType));
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static void Run(string fileName, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            }))
            {
                process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"{fileName} {arguments} failed: {error}");
                }
            }
        }
    }
}
