/*
 * Abstract watcher that reports, through FileWritten, a file path and the offset where new data
 * begins. Monitor starts and stops checking.
 */
using System;

namespace drabevan.EventRedirector.FileCheck {
    public abstract class FileChecker : IDisposable {
        public delegate void FileWrittenHandler(FileChecker source, string filePath, long offset);
        public FileWrittenHandler FileWritten;
        public abstract bool Monitor {
            get; set;
        }
        public abstract void Dispose();
    }
}
