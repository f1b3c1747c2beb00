using System;
using System.IO;
using Torritix.Obviria.Verification;
using Torritix.Tests;
using Xunit;

namespace Torritix.Obviria.ServiceShell.Tests
{
    /// <summary>
    /// The signature check of modules, collectors, packages and catalogs, and the hash check of downloads, where the
    /// service's tests do not reach them (signed, unsigned and tampered modules: <see cref="ServiceShellTests"/>;
    /// signed and unsigned catalogs and hex hashes: the update module's tests).
    /// </summary>
    public sealed class VerificationProviderTests
    {
        [Theory]
        [InlineData("dll")]
        [InlineData("cab")]
        public void IsTorritixSigned_refuses_a_signer_outside_the_trusted_CA(string format)
        {
            string folder = Path.Combine(Path.GetTempPath(), "verify-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string unsigned = Path.Combine(folder, "unsigned." + format);
                if (format == "dll")
                {
                    ServiceHost.Run("osslsigncode", $"remove-signature -in \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ShellTest.Principal.dll")}\" -out \"{unsigned}\"");
                }
                else
                {
                    File.WriteAllText(Path.Combine(folder, "catalog.xml"), "<Manifest />");
                    ServiceHost.Run("gcab", $"-c \"{unsigned}\" \"{Path.Combine(folder, "catalog.xml")}\"");
                }

                // Same subject and usage as the Torritix certificate, but self-signed: not issued by the trusted CA.
                string file = Path.Combine(folder, "file." + format);
                string certificate = Path.Combine(folder, "foreign.pem");
                string key = Path.Combine(folder, "foreign.key");
                ServiceHost.Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 30 -subj \"/CN=Torritix Inc./O=Torritix Inc.\" -addext extendedKeyUsage=codeSigning -keyout \"{key}\" -out \"{certificate}\"");
                ServiceHost.Run("osslsigncode", $"sign -certs \"{certificate}\" -key \"{key}\" -h sha256 -in \"{unsigned}\" -out \"{file}\"");

                Assert.False(VerificationProvider.IsTorritixSigned(file));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Theory]
        [InlineData("72wd2azPsHcByX/KLUFFYfoScSU=", true)]
        [InlineData("", false)]
        public void VerifyHash_takes_a_Base64_hash_and_refuses_an_empty_one(string hash, bool expected)
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "torritix");

                Assert.Equal(expected, VerificationProvider.VerifyHash(file, hash, HashType.SHA1));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
