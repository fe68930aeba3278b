/*
 * Schedulable item that exposes an optional next execution time and an OnTimeUp callback taking a
 * time.
 */
using System;

namespace drabevan.EventRedirector.Timer {
    public interface TimerItem {
        DateTime? GetNextTimeToExec();
        void OnTimeUp(DateTime dateTime);
    }
}
