/*
 * Covers log watching end to end, from appended lines to event log entries, and also checks the
 * filter and reader pieces on their own. NewChecker builds a checker over the "*.log" files of a
 * folder with two redirectors: fixed text "WARN" becomes a Warning, and a line matching the regex
 * "^E[0-9]+ " becomes an Error. The entries are read back by source, which is the log file's name.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using drabevan.EventRedirector.LogFile;
using drabevan.EventRedirector.Model;
using Xunit;

namespace drabevan.EventRedirector.Tests
{
    public class LogFileCheckerTests
    {
        /// <summary>
        /// Internal so DialogTests can put the same checker in the default configuration for the
        /// service.
        /// </summary>
        internal static LogFileChecker NewChecker(string directory, int interval)
        {
            LogFileChecker checker = new LogFileChecker();
            checker.DirectoryPath = directory;
            checker.FilePattern = "*.log";
            checker.CheckInterval = interval;
            EventLogRedirector fixedText = new EventLogRedirector();
            fixedText.LinePattern = "WARN";
            fixedText.EventType = EventLogEntryType.Warning;
            EventLogRedirector regex = new EventLogRedirector();
            regex.LinePattern = "^E[0-9]+ ";
            regex.RegExpFlag = true;
            regex.EventType = EventLogEntryType.Error;
            checker.Redirectors = new[] { fixedText, regex };
            return checker;
        }

        [Fact]
        public void MatchingLinesOfAGrowingFileReachTheEventLog()
        {
            string dir;
            string path = EventLogAssert.NewLogFile(out dir);
            // Written before monitoring starts, so it is expected not to be reported.
            EventLogAssert.Append(path, "old WARN line before monitoring");
            LogFileChecker checker = NewChecker(dir, 0);
            checker.Monitor = true;
            try
            {
                // "a WARN line" matches the fixed text and "E42 failure" matches the regex. "plain
                // line" matches neither, and "xE42 not at start" fails the regex's "^" anchor, so
                // exactly two entries are expected.
                EventLogAssert.Append(path, "a WARN line", "E42 failure", "plain line", "xE42 not at start");
                var entries = EventLogAssert.WaitFor("Application", Path.GetFileName(path), 2);
                Assert.Equal(new[] { "a WARN line/Warning", "E42 failure/Error" },
                    entries.Select(e => e.Message + "/" + e.EntryType).ToArray());
            }
            finally
            {
                // Turning monitoring off in finally keeps the watcher from running into later
                // tests.
                checker.Monitor = false;
            }
        }

        [Fact]
        public void FiltersPassOnlyMatchingLines()
        {
            var got = new System.Collections.Generic.List<string>();
            FilterHandler handler = (file, line) => got.Add(file + ":" + line);
            LogDataFilter fixedText = new FixStrLogDataFilter("WARN", handler);
            LogDataFilter regex = new RegExLogDataFilter("^E[0-9]+$", handler);
            // The fixed text match is case-sensitive, and "$" makes "E12x" fail. DoFilter returns
            // false and the handler is not called.
            Assert.False(fixedText.DoFilter("a.log", "warn in lower case"));
            Assert.False(regex.DoFilter("a.log", "E12x"));
            Assert.True(fixedText.DoFilter("a.log", "x WARN y"));
            Assert.True(regex.DoFilter("b.log", "E12"));
            Assert.Equal(new[] { "a.log:x WARN y", "b.log:E12" }, got);
        }

        [Fact]
        public void ReaderStartsAtTheOffsetAndPassesTheFileName()
        {
            string dir;
            string path = EventLogAssert.NewLogFile(out dir);
            EventLogAssert.Append(path, "first", "second", "third");
            var got = new System.Collections.Generic.List<string>();
            // The offset "first\n".Length, 6, starts reading at "second". The empty fixed text
            // passes every line, and the handler gets only the file name, not the full path.
            LogFileReader reader = new LogFileReader(path, "first\n".Length,
                new FixStrLogDataFilter("", (file, line) => got.Add(file + ":" + line)));
            reader.ReadData();
            string name = Path.GetFileName(path);
            Assert.Equal(new[] { name + ":second", name + ":third" }, got);
        }

        [Fact]
        public void AFileThatShrinksIsNotReportedButItsNextGrowthIs()
        {
            string dir;
            string path = EventLogAssert.NewLogFile(out dir);
            EventLogAssert.Append(path, "E1 old", "E2 old");
            LogFileChecker checker = NewChecker(dir, 0);
            checker.Monitor = true;
            try
            {
                // Rewriting the file as 5 bytes, shorter than the 14 before, shrinks it. "E3 x"
                // matches the regex but is expected not to reach the log. The one-second pause
                // lets the shrink be seen on its own before the file grows again with "E4 new".
                File.WriteAllText(path, "E3 x\n");
                System.Threading.Thread.Sleep(1000);
                EventLogAssert.Append(path, "E4 new");
                var entries = EventLogAssert.WaitFor("Application", Path.GetFileName(path), 1);
                Assert.Equal(new[] { "E4 new" }, entries.Select(e => e.Message).ToArray());
            }
            finally
            {
                checker.Monitor = false;
            }
        }
    }
}
