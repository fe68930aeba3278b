/*
 * Runs TimerItem callbacks at their scheduled times on one worker thread shared by the whole
 * process. Items wait in a queue sorted by next run time. The worker sleeps until the earliest
 * item is due, a queue change signals it, or it is told to stop; then it pops each past-due item
 * and calls OnTimeUp. AddTimerItem starts the worker on demand, and RemoveTimerItem stops it once
 * the queue empties. A popped item leaves the queue and is queued again only if AddTimerItem is
 * called for it again.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace drabevan.EventRedirector.Timer
{
    public class TimeManager
    {
        /// <summary>
        /// Keyed by next run time; SortedList rejects duplicate keys, so an item due at the same
        /// instant as another is keyed one tick later.
        /// </summary>
        private class TimerQueue : SortedList<DateTime, TimerItem>
        {
            public void AddItem(TimerItem item)
            {
                // An item with no next time is not queued, though addTimerItem still wakes the
                // worker.
                DateTime? nextTime = item.GetNextTimeToExec();
                if (nextTime != null)
                {
                    lock (this)
                    {
                        DateTime key = nextTime.Value;
                        while (this.ContainsKey(key)) key = key.AddTicks(1);
                        this.Add(key, item);
                    }
                }
            }

            public DateTime? PeekItemTime()
            {
                lock (this)
                {
                    // Earliest scheduled time, or null when the queue is empty.
                    if (this.Count == 0) return null;
                    return this.Keys[0];
                }
            }

            public TimerItem PopItem()
            {
                lock (this)
                {
                    if (this.Count == 0) return null;
                    TimerItem item = this.Values[0];
                    this.RemoveAt(0);
                    return item;
                }
            }

            /// <summary>
            /// Linear search by reference. Removes the first occurrence and reports whether one was
            /// found.
            /// </summary>
            public bool RemoveItem(TimerItem item)
            {
                lock (this)
                {
                    for (int index = 0; index < this.Values.Count; index++)
                    {
                        if (this.Values[index] == item)
                        {
                            this.RemoveAt(index);
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        enum WaitResult
        {
            Wait_Terminate, Wait_DataUpdate, Wait_Timeout
        };

        /// <summary>
        /// Created lazily, under locker_, by getInstance.
        /// </summary>
        static private TimeManager instance_ = null;
        static private object locker_ = new object();
        /// <summary>
        /// stop waits without limit for the worker thread to finish.
        /// </summary>
        private const int joinTimeout = Timeout.Infinite;

        private TimeManager()
        {
            // Auto-reset: a Set made while the worker is busy stays signaled until its next wait,
            // so a queue change or stop request is not missed. Each wait consumes the signal.
            updateSignal = new EventWaitHandle(false, EventResetMode.AutoReset);
            terminateSignal = new EventWaitHandle(false, EventResetMode.AutoReset);
        }

        /// <summary>
        /// Does nothing while a worker thread already exists.
        /// </summary>
        private void start()
        {
            if (this.myThread_ == null)
            {
                this.myThread_ = new Thread(new ThreadStart(this.threadFunc));
                this.myThread_.Start();
            }
        }

        private void stop()
        {
            if (this.myThread_ != null)
            {
                this.terminateSignal.Set();
                // The worker thread itself, stopping from a time-up handler, cannot wait for
                // itself; it ends at its next wait.
                if (this.myThread_ != Thread.CurrentThread)
                {
                    this.myThread_.Join(joinTimeout);
                }
                // Cleared so the next AddTimerItem starts a new worker.
                this.myThread_ = null;
            }
        }

        private void addTimerItem(TimerItem item)
        {
            timerQueue_.AddItem(item);
            // Wakes the worker so it recomputes its wait, since the new item may be due before the
            // one it is waiting for.
            this.updateSignal.Set();
        }

        private bool removeTimerItem(TimerItem item)
        {
            if (timerQueue_.RemoveItem(item))
            {
                // Wakes the worker so it stops waiting for a removed item's time.
                updateSignal.Set();
                return true;
            }
            else
            {
                return false;
            }
        }

        private void threadFunc()
        {
            while(true)
            {
                DateTime now = DateTime.Now;
        
                // A result of 0 goes straight to running due items. Timeout.Infinite, returned for
                // an empty queue, waits for a signal alone.
                int waitSec = this.getWaitSeconds(now);
                if (waitSec != 0)
                {
                    WaitResult r = this.waitEvent(waitSec);
                    if (r == WaitResult.Wait_Terminate)
                    {
                        return;
                    }
                    if (r == WaitResult.Wait_DataUpdate)
                    {
                        // A queue change restarts the pass with a fresh time.
                        continue;
                    }
                }

                // now was taken before the wait, so after a timeout the awaited item is usually
                // not yet older than it. That item runs on the next pass, where getWaitSeconds
                // sees it as past and returns 0.
                DateTime? nextTime;
                while ((nextTime = timerQueue_.PeekItemTime()) != null
                    && (nextTime < now))
                {
                    // Due items run in time order on this thread, each given the same now; a slow
                    // OnTimeUp delays the rest.
                    TimerItem item = timerQueue_.PopItem();
                    item.OnTimeUp(now);
                }
            }
        }

        /// <summary>
        /// Example: a next item 3.2 s ahead gives a span whose Seconds is 3, so waitEvent waits
        /// 3000 ms.
        /// </summary>
        private int getWaitSeconds(DateTime now)
        {
            DateTime? nextTime = timerQueue_.PeekItemTime();
            if (nextTime == null)
            {
                return Timeout.Infinite;
            }

            if (nextTime < now)
            {
                return 0;
            }
            TimeSpan span = (TimeSpan)(nextTime - now);
            return span.Seconds;
        }

        private WaitResult waitEvent(int timeout)
        {
            EventWaitHandle[] handles
                = new EventWaitHandle[] { this.terminateSignal, this.updateSignal };

            // Converts seconds to milliseconds; Timeout.Infinite (-1) is left as is and means no
            // limit to WaitAny.
            if (timeout != Timeout.Infinite) timeout *= 1000;
            // When both handles are set, WaitAny returns the lower index, so termination wins over
            // an update. A timeout returns WaitHandle.WaitTimeout and falls to default.
            switch (WaitHandle.WaitAny(handles, timeout, false))
            {
                case 0: return WaitResult.Wait_Terminate;
                case 1: return WaitResult.Wait_DataUpdate;
                default: return WaitResult.Wait_Timeout;
            }
        }

        private static TimeManager getInstance()
        {
            lock (locker_)
            {
                if (instance_ == null)
                {
                    instance_ = new TimeManager();
                }
            }
            return instance_;
        }

        public static void AddTimerItem(TimerItem item)
        {
            // Queued before start, so the worker's first pass already sees the item.
            getInstance().addTimerItem(item);
            getInstance().start();
        }

        public static bool RemoveTimerItem(TimerItem item)
        {
            bool f = getInstance().removeTimerItem(item);
            // The worker stops only after a removal that empties the queue. stop blocks until the
            // worker exits.
            if (f && (getInstance().timerQueue_.Count == 0))
            {
                getInstance().stop();
            }
            return f;
        }

        /// <summary>
        /// Shared between callers and the worker; each TimerQueue operation locks the queue itself.
        /// </summary>
        TimerQueue timerQueue_ = new TimerQueue();
        EventWaitHandle updateSignal;
        EventWaitHandle terminateSignal;
        Thread myThread_;
    }
}
