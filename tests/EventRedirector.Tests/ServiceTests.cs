/*
 * Drives EventRedirectorService through start, pause, continue and stop by invoking ServiceBase's
 * protected handlers through reflection. The config holds one checker on a new log directory and
 * is put at the default config path. After each step a line is appended to the watched log and the
 * Application event log is read. Lines are reported while running and held back while paused.
 * After continue, the held line is reported too, and nothing new arrives after stop.
 * DefaultConfigFile puts the earlier default config back afterwards.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using drabevan.EventRedirector.Model;
using Xunit;

namespace drabevan.EventRedirector.Tests
{
    public class ServiceTests
    {
        static void Call(ServiceBase service, string method, params object[] args)
        {
            // The handlers are protected virtual methods declared on ServiceBase, hence NonPublic
            // | Instance. Invoke then dispatches to the service's override. A misspelt name makes
            // GetMethod return null and the call throw.
            typeof(ServiceBase).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }

        [Fact]
        public void StartPauseContinueAndStopTheMonitoring()
        {
            string dir;
            string path = EventLogAssert.NewLogFile(out dir);
            // Entries are looked up by the log file's name as their source.
            string source = Path.GetFileName(path);
            ReportModel model = new ReportModel();
            model.AddChecker(LogFileCheckerTests.NewChecker(dir, 0));
            using (new DefaultConfigFile(model))
            {
                EventRedirectorService service = new EventRedirectorService();
                Assert.Equal("Event Redirector", service.ServiceName);
                // OnStart takes one string[] parameter, so it is wrapped in an object[]. Passed
                // bare, the string[] would itself become the zero-length argument list and the
                // invoke would fail on the parameter count.
                Call(service, "OnStart", new object[] { new string[0] });
                EventLogAssert.Append(path, "E1 started");
                Assert.Single(EventLogAssert.WaitFor("Application", source, 1));

                Call(service, "OnPause");
                EventLogAssert.Append(path, "E2 paused");
                // The pause gives the service time to report the line if it were still active, so
                // a single entry proves it held back.
                Thread.Sleep(1500);
                Assert.Single(EventLogAssert.Entries("Application", source));

                Call(service, "OnContinue");
                EventLogAssert.Append(path, "E3 continued");
                // The line appended while paused shows up after continue, in order, between the
                // other two.
                Assert.Equal(new[] { "E1 started", "E2 paused", "E3 continued" },
                    EventLogAssert.WaitFor("Application", source, 3).Select(e => e.Message).ToArray());

                Call(service, "OnStop");
                EventLogAssert.Append(path, "E4 stopped");
                Thread.Sleep(1500);
                // The count staying at 3 shows the line written after stop was never reported.
                Assert.Equal(3, EventLogAssert.Entries("Application", source).Count);
            }
        }
    }

    /// <summary>
    /// Puts a config file at the default path, and puts back what was there when disposed.
    /// </summary>
    sealed class DefaultConfigFile : System.IDisposable
    {
        readonly string path_ = ReportModel.DefaultConfigFilePath;
        /// <summary>
        /// Null when no file existed before, which makes Dispose delete the test's file instead of
        /// restoring bytes.
        /// </summary>
        readonly byte[] saved_;

        public DefaultConfigFile(ReportModel model)
        {
            saved_ = File.Exists(path_) ? File.ReadAllBytes(path_) : null;
            // The current file's bytes are read before this overwrite, so they can be written
            // back.
            model.Serialize(path_);
        }

        public void Dispose()
        {
            if (saved_ != null)
            {
                File.WriteAllBytes(path_, saved_);
            }
            else
            {
                File.Delete(path_);
            }
        }
    }
}
