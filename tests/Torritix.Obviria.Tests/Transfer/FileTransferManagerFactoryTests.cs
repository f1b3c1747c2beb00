/*
 * Downloads through the manager that FileTransferManagerFactory returns for a fixed application
 * id. The cases are a whole local file by file URI, and a whole file over HTTP from a test server
 * through BITS. An unknown scheme must be refused. A missing file, under either scheme, must fail
 * with a scheme-specific exception and leave no file behind. Download starts each operation and
 * polls it until it settles or 30 seconds pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Obviria.Transfer;
using Torritix.Tests;
using Xunit;

namespace Torritix.Obviria.Tests.Transfer
{
    public class FileTransferManagerFactoryTests
    {
        private const string AppId = "TransferTests";

        [Fact]
        public void DownloadsAFileUriWhole()
        {
            // The content is random but seeded by its length, so each size gives the same bytes on
            // every run.
            var content = Content(200000);
            var remote = Path.Combine(NewFolder(), "driver.exe");
            File.WriteAllBytes(remote, content);
            var local = Path.Combine(NewFolder(), "driver.exe");

            var operation = Download(new Uri(remote), local, new Recorder());

            Assert.Equal(TransferOperationStatus.Completed, operation.TransferStatus);
            Assert.Equal(content, File.ReadAllBytes(local));
        }

        [Fact]
        public void DownloadsAnHttpUriWholeThroughBits()
        {
            var content = Content(300000);
            var local = Path.Combine(NewFolder(), "catalog.xml");
            var recorder = new Recorder();
            using (var server = new HttpHost(path => path == "/catalog.xml" ? content : null))
            {
                var operation = Download(new Uri(server.Url + "catalog.xml"), local, recorder);

                Assert.Equal(TransferOperationStatus.Completed, operation.TransferStatus);
                Assert.Equal(content.Length, operation.BytesTransferred);
                Assert.All(server.Requests, request => Assert.Equal(AppId, request.UserAgent));
            }

            Assert.Equal(TransferOperationStatus.Completed, recorder.Statuses.Last());
            Assert.Equal(content, File.ReadAllBytes(local));
            // Only the target file remains in its folder, so no temporary download file is left
            // behind after completion.
            Assert.Equal(new[] { "catalog.xml" }, Directory.GetFiles(Path.GetDirectoryName(local)).Select(Path.GetFileName));
        }

        [Fact]
        public void RefusesAnUnknownScheme()
        {
            var manager = FileTransferManagerFactory.GetTransferManager(AppId);

            var ex = Assert.Throws<NotImplementedException>(() =>
            {
                // The exception must come from CreateOperationAsync itself, because the lambda
                // never waits on the returned task.
                _ = manager.CreateOperationAsync(new Uri("gopher://127.0.0.1/catalog.xml"), Path.Combine(NewFolder(), "catalog.xml"), null);
            });
            Assert.Equal("Invalid schema", ex.Message);
        }

        [Theory]
        [InlineData("http", typeof(TransferException))]
        [InlineData("file", typeof(System.Net.WebException))]
        public void AMissingFileFailsWithTheError(string scheme, Type error)
        {
            var local = Path.Combine(NewFolder(), "missing.xml");
            using (var server = new HttpHost(path => null))
            {
                // For http the server's handler returns no content for any path; for file the path
                // names nothing in a new, empty folder.
                var remote = scheme == "http" ? new Uri(server.Url + "missing.xml") : new Uri(Path.Combine(NewFolder(), "missing.xml"));

                var operation = Download(remote, local, new Recorder());

                Assert.Equal(TransferOperationStatus.Failed, operation.TransferStatus);
                Assert.IsType(error, operation.Exception);
            }

            // A failed download must not leave a partial or empty file at the local path.
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(local)));
        }

        private static IFileTransferOperation Download(Uri remote, string local, Recorder recorder)
        {
            var operation = FileTransferManagerFactory.GetTransferManager(AppId).CreateOperationAsync(remote, local, recorder).Result;
            // A small retry delay and a short no-progress timeout let a failing transfer settle
            // within the polling limit.
            operation.MinimumRetryDelay = 1;
            operation.NoProgressTimeout = 5;
            operation.Start();
            var watch = Stopwatch.StartNew();
            // Polling continues while the operation waits or transfers, and also while it has
            // failed but has no exception yet, because the tests need that exception; any other
            // status, or 30 seconds, ends it.
            while (watch.Elapsed < TimeSpan.FromSeconds(30) &&
                   (operation.TransferStatus == TransferOperationStatus.Waiting ||
                    operation.TransferStatus == TransferOperationStatus.Transferring ||
                    (operation.TransferStatus == TransferOperationStatus.Failed && operation.Exception == null)))
            {
                Thread.Sleep(50);
            }

            return operation;
        }

        private static byte[] Content(int length)
        {
            var content = new byte[length];
            new Random(length).NextBytes(content);
            return content;
        }

        private static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Records each reported status; the lock serialises reports that arrive on different
        /// threads.
        /// </summary>
        private sealed class Recorder : IProgress<IFileTransferOperation>
        {
            public List<TransferOperationStatus> Statuses { get; } = new List<TransferOperationStatus>();

            public void Report(IFileTransferOperation value)
            {
                lock (Statuses)
                {
                    Statuses.Add(value.TransferStatus);
                }
            }
        }
    }
}
