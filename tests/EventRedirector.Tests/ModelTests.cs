/*
 * Tests of the report model. A config written with Serialize and read back with Deserialize keeps
 * every checker and redirector field, including blank entries. A config path with no file behind
 * it yields an empty model whose Save writes to that path. Modified rises from a nested redirector
 * to the model, and clearing it on the model clears the redirector too.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using drabevan.EventRedirector.Model;
using Xunit;

namespace drabevan.EventRedirector.Tests
{
    public class ModelTests
    {
        [Fact]
        public void ConfigFileRoundTripKeepsCheckersAndRedirectors()
        {
            ReportModel model = new ReportModel();
            LogFileChecker checker = new LogFileChecker();
            checker.Name = "web";
            // Non-ASCII text here checks that the description's characters come back unchanged
            // after the XML round trip.
            checker.Description = "説明";
            checker.DirectoryPath = "/var/log/web";
            checker.FilePattern = "access*.log";
            checker.CheckInterval = 30;
            EventLogRedirector redirector = new EventLogRedirector();
            redirector.Name = "errors";
            redirector.LinePattern = "^E[0-9]+";
            redirector.RegExpFlag = true;
            redirector.EventLogName = "WebLog";
            redirector.EventType = EventLogEntryType.Error;
            checker.AddRedirector(redirector);
            // A default redirector, and below a default checker, are added so the counts of 2
            // prove blank entries are kept and not dropped.
            checker.AddRedirector(new EventLogRedirector());
            model.AddChecker(checker);
            model.AddChecker(new LogFileChecker());
            string path = Path.Combine(EventLogAssert.NewFolder(), "config.xml");

            model.Serialize(path);
            ReportModel read = ReportModel.Deserialize(path);

            // The model read back remembers the file it came from, which is what Save relies on
            // later.
            Assert.Equal(path, read.SourceFilePath);
            Assert.Equal(2, read.LogFileCheckers.Length);
            LogFileChecker c = read.LogFileCheckers[0];
            Assert.Equal(new[] { "web", "説明", "/var/log/web", "access*.log" },
                new[] { c.Name, c.Description, c.DirectoryPath, c.FilePattern });
            Assert.Equal(30, c.CheckInterval);
            Assert.Equal(2, c.Redirectors.Length);
            EventLogRedirector r = c.Redirectors[0];
            Assert.Equal(new[] { "errors", "^E[0-9]+", "WebLog" }, new[] { r.Name, r.LinePattern, r.EventLogName });
            Assert.True(r.RegExpFlag);
            Assert.Equal(EventLogEntryType.Error, r.EventType);
            // A model freshly read from disk is expected to report no unsaved edits.
            Assert.False(read.Modified);
        }

        [Fact]
        public void MissingConfigFileGivesEmptyModelThatSavesThere()
        {
            string path = Path.Combine(EventLogAssert.NewFolder(), "new.xml");
            // Nothing exists at this path yet, and Deserialize is expected to return an empty
            // model rather than throw.
            ReportModel model = ReportModel.Deserialize(path);
            Assert.Empty(model.LogFileCheckers);
            model.AddChecker(new LogFileChecker());
            // Save takes no path, so reading the file back with one checker shows it wrote to the
            // path Deserialize was given.
            model.Save();
            Assert.Single(ReportModel.Deserialize(path).LogFileCheckers);
        }

        [Fact]
        public void ModifiedFollowsEditsAndClearingCascades()
        {
            ReportModel model = new ReportModel();
            LogFileChecker checker = new LogFileChecker();
            EventLogRedirector redirector = new EventLogRedirector();
            // The arrays are set through the properties rather than AddChecker or AddRedirector,
            // and the next assert expects that alone not to mark the model modified.
            checker.Redirectors = new[] { redirector };
            model.LogFileCheckers = new[] { checker };
            Assert.False(model.Modified);
            redirector.Modified = true;
            Assert.True(model.Modified);
            model.Modified = false;
            Assert.False(redirector.Modified);
        }
    }
}
