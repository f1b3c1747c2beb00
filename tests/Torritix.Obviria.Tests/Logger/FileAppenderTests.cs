using System;
using System.IO;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Logger.Appender;
using Torritix.Obviria.Logger.Filter;
using Torritix.Obviria.Logger.Layout;
using Xunit;

namespace Torritix.Obviria.Tests.Logger
{
    public class FileAppenderTests
    {
        [Fact]
        public void WritesTheEventsInItsLevelRangeWithTheLayout()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "/client.log");
            var appender = new FileAppender
            {
                File = file,
                LockingModel = new FileAppender.InterProcessLock(),
                Layout = new PatternLayout(e => $"{e.Level}|{e.LoggerName}|{e.Message}") { IgnoresException = false },
                FilterList = { new LevelRangeFilter { LogLevelMin = LogLevel.Info, LogLevelMax = LogLevel.Error } },
            };
            LogManager.Configure(typeof(FileAppenderTests).Assembly, appender);
            var log = LogManager.GetLogger(typeof(FileAppenderTests));

            log.Debug("hidden");
            log.Info("shown");
            log.Error("failed", new InvalidOperationException("boom"));
            log.Fatal("too high");

            var lines = File.ReadAllLines(file);
            Assert.Equal(new[]
            {
                $"Info|{typeof(FileAppenderTests).FullName}|shown",
                $"Error|{typeof(FileAppenderTests).FullName}|failed",
            }, lines);
        }
    }
}
