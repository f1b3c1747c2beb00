using System;
using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.Tests.StateMonitorPeer
{
    /// <summary>
    /// The service side of the StateMonitor tests, run as a process of its own: it publishes a starting service,
    /// then on a line from standard input a busy one with its progress and user names, and ends when its input ends
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            ServiceStateMonitor monitor = StateMonitorFactory.CreateServiceInstance();
            monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Starting;
            Console.WriteLine("starting");

            Console.ReadLine();
            monitor.UserNames = new[] { "alice", "bob" };
            monitor.BusyCategory = ServiceStateMonitor.OperationCategory.Download;
            monitor.SendOperationStartNotification(Guid.NewGuid(), "Download");
            monitor.ProgressItemName = "catalog.cab";
            monitor.ProgressCompletion = 0.5f;
            monitor.SetBusy("Operation Name=Download,Owner=peer");
            Console.WriteLine("busy");

            Console.ReadLine();
            StateMonitorFactory.Dispose();
        }
    }
}
