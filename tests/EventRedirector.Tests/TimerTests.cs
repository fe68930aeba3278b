using System.IO;
using System.Linq;
using System.Threading;
using drabevan.EventRedirector.Model;
using drabevan.EventRedirector.Timer;
using Xunit;

namespace drabevan.EventRedirector.Tests
{
    public class TimerTests
    {
        [Fact]
        public void AnIntervalItemRunsOnceForEachIntervalThatPasses()
        {
            int calls = 0;
            IntervalTimerItem item = new IntervalTimerItem((i, t) => Interlocked.Increment(ref calls), 1);
            TimeManager.AddTimerItem(item);
            Thread.Sleep(3500);
            TimeManager.RemoveTimerItem(item);
            Assert.InRange(calls, 2, 5);
        }

        [Fact]
        public void PeriodicChecksBesideTheWatcherReportEachLineOnce()
        {
            string dir;
            string path = EventLogAssert.NewLogFile(out dir);
            EventLogAssert.Append(path, "start");
            LogFileChecker checker = LogFileCheckerTests.NewChecker(dir, 1);
            checker.Monitor = true;
            try
            {
                EventLogAssert.Append(path, "E1 one", "two WARN", "three");
                Thread.Sleep(2500);
                Assert.Equal(new[] { "E1 one", "two WARN" },
                    EventLogAssert.WaitFor("Application", Path.GetFileName(path), 2).Select(e => e.Message).ToArray());
            }
            finally
            {
                checker.Monitor = false;
            }
        }
    }
}
