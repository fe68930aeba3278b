using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

// The tests share the event log, the default config file and the service's registry key.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace drabevan.EventRedirector.Tests
{
    /// <summary>
    /// Reads what reached the event log, and makes the folders and log files the tests watch.
    /// </summary>
    static class EventLogAssert
    {
        /// <summary>
        /// A folder of its own and a file name used nowhere else: the file name is the event
        /// source, and a source stays bound to the first log it was written to.
        /// </summary>
        public static string NewLogFile(out string directory)
        {
            directory = NewFolder();
            Directory.CreateDirectory(directory);
            return Path.Combine(directory, "t" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".log");
        }

        /// <summary>
        /// A path for a folder of the test's own, not yet made.
        /// </summary>
        public static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), "evr-" + Guid.NewGuid().ToString("N"));
        }

        public static void Append(string path, params string[] lines)
        {
            File.AppendAllText(path, string.Join("\n", lines) + "\n");
        }

        public static List<EventLogEntry> Entries(string logName, string source)
        {
            if (!System.Diagnostics.EventLog.Exists(logName))
            {
                return new List<EventLogEntry>();
            }
            // Mono's file-backed log throws on an entry that is being written: read again.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (System.Diagnostics.EventLog log = new System.Diagnostics.EventLog(logName))
                    {
                        return log.Entries.Cast<EventLogEntry>().Where(e => e.Source == source).ToList();
                    }
                }
                catch (NullReferenceException) when (attempt < 20)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Waits until the source has at least count entries, then a little longer for any
        /// surplus, and returns them all.
        /// </summary>
        public static List<EventLogEntry> WaitFor(string logName, string source, int count)
        {
            DateTime limit = DateTime.Now.AddSeconds(15);
            while (Entries(logName, source).Count < count && DateTime.Now < limit)
            {
                Thread.Sleep(100);
            }
            Thread.Sleep(1500);
            return Entries(logName, source);
        }
    }
}
