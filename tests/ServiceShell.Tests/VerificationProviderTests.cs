using System.IO;
using Torritix.Obviria.Verification;
using Xunit;

namespace Torritix.Obviria.ServiceShell.Tests
{
    /// <summary>
    /// The hash check that the update domain runs on downloaded catalogs, collectors and driver packages.
    /// </summary>
    public sealed class VerificationProviderTests
    {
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
    }
}
