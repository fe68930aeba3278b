/*
 * Tests TimeManager, a shared scheduler that timer items are added to and removed from. Interval
 * items run about once per interval, and two items due at the same instant both run. An item
 * removing itself inside its own handler leaves later items still running. A LogFileChecker
 * monitoring a folder reports each matching line once, even with periodic checks beside its
 * watcher and a file deleted. Counters use Interlocked.Increment because the handlers run on the
 * scheduler's worker, not the test thread.
 */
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
        /// <summary>
        /// Queues an item with a one second interval for the given time and counts its runs.
        /// </summary>
        static int RunsOfAnIntervalItem(int milliseconds)
        {
            int calls = 0;
            // The handler gets the item and a time, and the final 1 is the interval the summary
            // gives as one second.
            IntervalTimerItem item = new IntervalTimerItem((i, t) => Interlocked.Increment(ref calls), 1);
            TimeManager.AddTimerItem(item);
            Thread.Sleep(milliseconds);
            TimeManager.RemoveTimerItem(item);
            return calls;
        }

        [Fact]
        public void AnIntervalItemRunsOnceForEachIntervalThatPasses()
        {
            // Over 3.5 seconds about three runs are due; the range 2 to 5 allows for timing jitter
            // in either direction.
            Assert.InRange(RunsOfAnIntervalItem(3500), 2, 5);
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
                // Due one second out and checked after 2.5 seconds, exactly 2 means each item ran
                // once, neither skipped nor repeated.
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
            // The handler receives its own item as i and removes it while it is being run.
            TimeManager.AddTimerItem(new IntervalTimerItem((i, t) => TimeManager.RemoveTimerItem(i), 1));
            Thread.Sleep(2500);
            // A new item added afterwards still runs, showing the worker survived the
            // self-removal.
            Assert.NotEqual(0, RunsOfAnIntervalItem(2500));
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
            // Setting Monitor starts the checker; the finally block turns it off so it does not
            // outlive the test.
            checker.Monitor = true;
            try
            {
                // A deleted file is passed over, and the periodic checks go on.
                File.Delete(deleted);
                EventLogAssert.Append(path, "E1 one", "two WARN", "three");
                Thread.Sleep(2500);
                // "three" is expected not to be reported, and each of the two matching lines
                // appears exactly once.
                Assert.Equal(new[] { "E1 one", "two WARN" },
                    EventLogAssert.WaitFor("Application", Path.GetFileName(path), 2).Select(e => e.Message).ToArray());
                // The scheduler still runs items after the deleted file was passed over.
                Assert.NotEqual(0, RunsOfAnIntervalItem(2000));
            }
            finally
            {
                checker.Monitor = false;
            }
        }
    }
}
