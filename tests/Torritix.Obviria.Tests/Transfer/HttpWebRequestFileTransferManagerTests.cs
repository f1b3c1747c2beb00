using System;
using System.IO;
using System.Net;
using Torritix.Obviria.Transfer;
using Xunit;

namespace Torritix.Obviria.Tests.Transfer
{
    public class HttpWebRequestFileTransferManagerTests
    {
        [Fact]
        public void DownloadsAFileLargerThanOneSegmentInRanges()
        {
            var content = new byte[3 * 1024 * 1024 + 100000];
            new Random(7).NextBytes(content);
            var local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "catalog.cab");
            using (var server = new LoopbackFileServer("catalog.cab", content))
            {
                var result = new HttpWebRequestFileTransferManager().DownLoad("TransferTests", server.FileUri, local);

                Assert.Equal(WebExceptionStatus.Success, result);
                Assert.Equal(2, server.RangeRequests);
                Assert.Equal(content, File.ReadAllBytes(local));
            }
        }
    }
}
