/*
 * Runs against the one Update.Principal service that the shared fixture starts, asking it through
 * the service factory. One test counts the one-time pings the telemetry receiver recorded for a
 * new application, with and without consent. The other waits for the scheduled scan in the service
 * log and compares the last check time before and after it. Both tests share the service and its
 * receiver, so each application's distinct name keeps its records apart.
 */
using System;
using System.Linq;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update;
using Xunit;

namespace Torritix.Obviria.Telemetry.Tests
{
    [Collection(UpdateServiceCollection.Name)]
    public class UpdateServiceTests
    {
        private readonly UpdateServiceFixture _Service;

        public UpdateServiceTests(UpdateServiceFixture service)
        {
            _Service = service;
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void ANewApplicationSendsItsOneTimePingOnceAndOnlyWithConsent(bool consent, int expectedPings)
        {
            // The consent flag is part of the name, so the two cases of the theory count their
            // pings separately on the shared receiver.
            var application = new ApplicationInfo("Telemetry test " + consent, "2.1", consent);

            using (ServiceFactoryPool.Get("Update.Principal").Create<IUpdate>(out var update))
            {
                update.GetLastCheck(application);
                // Waits for a first ping, or until the timeout, which is shorter when no ping is
                // expected; the second GetLastCheck then gives the service a chance to send a
                // duplicate.
                UpdateServiceFixture.WaitFor(() => PingsOf(application) > 0, TimeSpan.FromSeconds(consent ? 20 : 5));
                update.GetLastCheck(application);
            }

            // Waits for more pings than expected, so the wait only ends early if an extra one
            // arrives; the count must then be exactly 1 with consent and 0 without.
            UpdateServiceFixture.WaitFor(() => PingsOf(application) > expectedPings, TimeSpan.FromSeconds(5));
            Assert.Equal(expectedPings, PingsOf(application));
        }

        [Fact]
        public void TheScheduleMakesTheRunningServiceScanWithoutAClientAsking()
        {
            var application = new ApplicationInfo("Schedule test", "1.0");
            Func<DateTime> lastCheck = () =>
            {
                using (ServiceFactoryPool.Get("Update.Principal").Create<IUpdate>(out var update))
                {
                    return update.GetLastCheck(application);
                }
            };

            // The scheduled time lies ScheduleLead after the fixture started, so no scan for this
            // schedule can have run yet.
            Assert.True(lastCheck() < _Service.ScheduledTime);
            UpdateServiceFixture.WaitFor(
                () => _Service.ReadLog().Contains("Scheduled scan found"),
                UpdateServiceFixture.ScheduleLead + TimeSpan.FromMinutes(2));

            string log = _Service.ReadLog();
            // On failure the message shows only the log lines that mention the scheduler or are
            // marked as errors.
            Assert.True(log.Contains("Scheduled scan found 2 updates"), string.Join("\n", log.Split('\n').Where(line => line.Contains("Scheduler") || line.Contains("ERROR"))));
            Assert.True(lastCheck() >= _Service.ScheduledTime);
        }

        private int PingsOf(ApplicationInfo application)
        {
            // A request counts as a ping of this application when its body holds both the ping
            // event name and a JSON value equal to the application's name.
            return _Service.Receiver.Requests
                .Count(request => request.Body.Contains("urn:torritix:update:ApplicationOneTimePing") && request.Body.Contains("\"value\":\"" + application.Name + "\""));
        }
    }
}
