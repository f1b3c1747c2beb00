/*
 * Checks that the transfer manager fetches a file bigger than one segment from a local HTTP host
 * in ranged requests and writes it byte for byte into a new temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Torritix.Obviria.Transfer;
using Torritix.Tests;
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
            using (var server = new HttpHost(path => content))
            {
                var result = new HttpWebRequestFileTransferManager().DownLoad("TransferTests", new Uri(server.Url + "catalog.cab"), local);

                Assert.Equal(WebExceptionStatus.Success, result);
                // Only requests that carry a Range header are counted, and exactly two are
                // expected for this size.
                Assert.Equal(2, server.Requests.Count(request => request.Range != null));
                Assert.Equal(content, File.ReadAllBytes(local));
            }
        }
    }
}
