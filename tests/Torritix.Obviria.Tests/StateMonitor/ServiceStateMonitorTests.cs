/*
 * Starts the StateMonitorPeer process as the service side and checks, over a shared data folder,
 * that a client monitor sees its Starting state and then its busy state with every busy detail the
 * peer set. The test and the peer take turns over the peer's standard input and output, so each
 * client check follows the matching publish. A theory checks the static rules that classify reboot
 * states and self or chained update states.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Utility;
using Xunit;
using States = Torritix.Obviria.Configuration.ServiceStateMonitor.ServiceStates;

namespace Torritix.Obviria.Tests.StateMonitor
{
    public class ServiceStateMonitorTests
    {
        [Fact]
        public void AClientSeesTheStateThatTheServiceProcessPublishes()
        {
            string dataPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string formerDataPath = Environment.GetEnvironmentVariable(FilePathUtility.DATA_PATH_VARIABLE);
            // The client in this process and the peer must use the same data folder, so the
            // variable is set here and in the peer's environment; the former value is restored at
            // the end.
            Environment.SetEnvironmentVariable(FilePathUtility.DATA_PATH_VARIABLE, dataPath);

            // The service side runs in a process of its own (tests/StateMonitorPeer, copied beside the tests)
            string peer = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ServiceStateMonitorTests).Assembly.CodeBase).LocalPath), "StateMonitorPeer.exe");
            var start = new ProcessStartInfo(peer) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.EnvironmentVariables[FilePathUtility.DATA_PATH_VARIABLE] = dataPath;

            using (Process service = Process.Start(start))
            {
                try
                {
                    // Reading "starting" waits until the peer has published its first state, and
                    // only then is the client created.
                    Assert.Equal("starting", service.StandardOutput.ReadLine());

                    ServiceStateMonitor client = StateMonitorFactory.CreateClientInstance();
                    var changes = new BlockingCollection<ServiceStateChangedEventArgs>();
                    client.StateChangedEvent += (sender, e) => changes.Add(e);

                    // The first change the client reports must be the Starting state that was
                    // already published.
                    Assert.True(changes.TryTake(out var first, 10000));
                    Assert.Equal(States.Starting, first.NewState);

                    service.StandardInput.WriteLine("go");
                    Assert.Equal("busy", service.StandardOutput.ReadLine());

                    Assert.True(changes.TryTake(out var busy, 10000));
                    Assert.Equal(States.Starting, busy.PriorState);
                    Assert.Equal(States.OperationInProgress, busy.NewState);
                    // Sequence grows with each change, which shows the busy change came after the
                    // first.
                    Assert.True(busy.Sequence > first.Sequence);

                    Assert.True(client.IsBusy);
                    // The owner comes from the Owner entry in the string the peer passed to
                    // SetBusy.
                    Assert.Equal("peer", client.GetBusyProperty(ServiceStateMonitor.OWNER));
                    Assert.Equal("Download", client.OperationName);
                    Assert.Equal(ServiceStateMonitor.OperationCategory.Download, client.BusyCategory);
                    Assert.Equal("catalog.cab", client.ProgressItemName);
                    Assert.Equal(0.5f, client.ProgressCompletion);
                    Assert.Equal(new[] { "alice", "bob" }, client.UserNames);
                }
                finally
                {
                    // Closing standard input ends the peer's second ReadLine, so it disposes its
                    // monitor and exits before the folder is deleted.
                    StateMonitorFactory.Dispose();
                    service.StandardInput.Close();
                    service.WaitForExit(10000);
                    Directory.Delete(dataPath, true);
                    Environment.SetEnvironmentVariable(FilePathUtility.DATA_PATH_VARIABLE, formerDataPath);
                }
            }
        }

        [Theory]
        [InlineData(States.Available, false, false)]
        [InlineData(States.RebootRequired, true, false)]
        [InlineData(States.ApplyPendingUpdates, false, true)]
        public void RebootAndSelfUpdateRulesClassifyEachKindOfState(States state, bool rebootNeeded, bool selfOrChainedUpdate)
        {
            Assert.Equal(rebootNeeded, ServiceStateMonitor.IsRebootNeeded(state));
            Assert.Equal(selfOrChainedUpdate, ServiceStateMonitor.IsSelfOrChainedUpdate(state));
        }
    }
}
