using System;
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

        /// <summary>
        /// Runs once, at the time the test gives.
        /// </summary>
        class OnceAt : AbstractTimerItemImpl
        {
            readonly DateTime time_;
            public OnceAt(DateTime time, TimeUpHandler handler) : base(handler) { time_ = time; }
            public override DateTime? GetNextTimeToExec() { return time_; }
        }

        [Fact]
        public void ItemsDueAtTheSameInstantBothRun()
        {
            int calls = 0;
            // Removing the last queued item stops the worker; the one-off items leave by themselves.
            IntervalTimerItem keeper = new IntervalTimerItem((i, t) => { }, 1);
            TimeManager.AddTimerItem(keeper);
            try
            {
                DateTime due = DateTime.Now.AddSeconds(1);
                TimeManager.AddTimerItem(new OnceAt(due, (i, t) => Interlocked.Increment(ref calls)));
                TimeManager.AddTimerItem(new OnceAt(due, (i, t) => Interlocked.Increment(ref calls)));
                Thread.Sleep(2500);
                Assert.Equal(2, calls);
            }
            finally
            {
                TimeManager.RemoveTimerItem(keeper);
            }
        }

        [Fact]
        public void AnItemThatRemovesItselfLeavesTheSchedulerWorking()
        {
            TimeManager.AddTimerItem(new IntervalTimerItem((i, t) => TimeManager.RemoveTimerItem(i), 1));
            Thread.Sleep(2500);
            int calls = 0;
            IntervalTimerItem item = new IntervalTimerItem((i, t) => Interlocked.Increment(ref calls), 1);
            TimeManager.AddTimerItem(item);
            Thread.Sleep(2500);
            Assert.NotEqual(0, calls);
            TimeManager.RemoveTimerItem(item);
        }

        [Fact]
        public void PeriodicChecksBesideTheWatcherReportEachLineOnce()
        {
            string dir;
            string path = EventLogAssert.NewLogFile(out dir);
            EventLogAssert.Append(path, "start");
            string deleted = Path.Combine(dir, "deleted.log");
            EventLogAssert.Append(deleted, "start");
            LogFileChecker checker = LogFileCheckerTests.NewChecker(dir, 1);
            checker.Monitor = true;
            try
            {
                // A deleted file is passed over, and the periodic checks go on.
                File.Delete(deleted);
                EventLogAssert.Append(path, "E1 one", "two WARN", "three");
                Thread.Sleep(2500);
                Assert.Equal(new[] { "E1 one", "two WARN" },
                    EventLogAssert.WaitFor("Application", Path.GetFileName(path), 2).Select(e => e.Message).ToArray());
                int calls = 0;
                IntervalTimerItem probe = new IntervalTimerItem((i, t) => Interlocked.Increment(ref calls), 1);
                TimeManager.AddTimerItem(probe);
                Thread.Sleep(2000);
                TimeManager.RemoveTimerItem(probe);
                Assert.NotEqual(0, calls);
            }
            finally
            {
                checker.Monitor = false;
            }
        }
    }
}
