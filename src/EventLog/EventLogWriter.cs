/*
 * Writes entries to one named Windows event log. The System.Diagnostics.EventLog object is created
 * on the first write and reused after that. Each Write sets the source before writing, so one
 * writer can log for several sources in turn.
 */
using System;
using System.Diagnostics;

namespace drabevan.EventRedirector.EventLog
{
    /// <summary>
    /// システムイベントログへのライターを定義するクラス
    /// </summary>
    public class EventLogWriter
    {
        String logName_;
        /// <summary>
        /// ログ名を取得します。
        /// </summary>
        public String LogName { get { return logName_; } }

        System.Diagnostics.EventLog eventLog_;

        private System.Diagnostics.EventLog getEventLog()
        {
            if (eventLog_ == null)
            {
                eventLog_ = new System.Diagnostics.EventLog(this.logName_);
            }
            return eventLog_;
        }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="logName">ログ名</param>
        /// <exception cref="ArgumentException">パラメータがnullの場合発生</exception>
        public EventLogWriter(String logName)
        {
            // Only null is rejected, and it raises ArgumentException rather than
            // ArgumentNullException; an empty name passes.
            if (logName == null)
            {
                throw new ArgumentException("Parameter is null");
            }
            logName_ = logName;
        }

        /// <summary>
        /// イベントログにデータを書き込みます。
        /// </summary>
        /// <param name="entry">イベント種別</param>
        /// <param name="source">ログ出力者</param>
        /// <param name="message">ログ内容</param>
        public void Write(EventLogEntryType entry, String source, String message)
        {
            System.Diagnostics.EventLog log = getEventLog();
            // The source is set on the shared EventLog object on every call, so each entry carries
            // the source passed with it.
            log.Source = source;
            log.WriteEntry(message, entry);
        }
    }
}
