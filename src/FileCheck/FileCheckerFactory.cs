/*
 * Chooses the implementation: a positive interval gives TimerFileChecker, which polls on a timer
 * as well as watching. Zero, a negative interval or no interval gives the watcher-only
 * FileCheckerImpl.
 */
namespace drabevan.EventRedirector.FileCheck {
    public sealed class FileCheckerFactory {
        public static FileChecker createFileChecker(string directory, string filePattern) {
            return new FileCheckerImpl(directory, filePattern );
        }
        public static FileChecker createFileChecker(string directory, string filePattern, int interval) {
            if(interval > 0) {
                return new TimerFileChecker(directory, filePattern, interval);
            }
            return new FileCheckerImpl(directory, filePattern);
        }
    }
}
