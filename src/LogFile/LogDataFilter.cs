/*
 * Filter contract that tests one line of a named log file and returns a bool.
 */
namespace drabevan.EventRedirector.LogFile {
    public interface LogDataFilter {
        bool DoFilter(string filename, string lineData);
    }
}
