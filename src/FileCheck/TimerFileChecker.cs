using System;
using drabevan.EventRedirector.Timer;

namespace drabevan.EventRedirector.FileCheck {
    internal class TimerFileChecker : FileCheckerImpl {
        private TimerItem timerItem_;

        private int interval_;

        /// <summary>
        /// An interval of zero or less leaves polling off, and only the change notices from the
        /// base class remain.
        /// </summary>
        internal TimerFileChecker(string directoryPath, string filePattern, int interval)
            : base(directoryPath, filePattern) {
            this.interval_ = interval;
        }


        public override void Dispose() {
            this.Monitor = false;
            base.Dispose();
        }

        public override bool Monitor {
            set {
                // The polling timer runs alongside the watcher, so one write can be seen by both.
                // Both check under the map's lock, so the second finds no growth and it is not
                // reported twice.
                base.Monitor = value;
                if(value) {
                    startMonitor();
                } else {
                    stopMonitor();
                }
            }
        }

        private void startMonitor() {
            if(timerItem_ == null && interval_ > 0) {
                timerItem_ = new IntervalTimerItem(onTimeUp, interval_);
                TimeManager.AddTimerItem(timerItem_);
            }
        }

        private void stopMonitor() {
            if(timerItem_ != null) {
                TimeManager.RemoveTimerItem(timerItem_);
                timerItem_ = null;
            }
        }

        private void onTimeUp(TimerItem item, DateTime upTime) {
            long newSize;
            // Only files known at construction or seen through a change notice are polled. A new
            // file that never raises a notice is not polled.
            lock(this.fileMap_) {
                foreach(FileCheckElement element in this.fileMap_.Values) {
                    // A polled file that was deleted is skipped, and the rest are still polled.
                    System.IO.FileInfo fi = new System.IO.FileInfo(element.filePath);
                    if(!fi.Exists) {
                        continue;
                    }
                    newSize = fi.Length;
                    if(element.lastSize < newSize) {
                        FileWritten.Invoke(this, element.filePath, element.lastSize);
                    }
                    element.lastSize = newSize;
                }
            }
        }
    }
}
