/*
 * Defines one redirect rule. Lines matching LinePattern, as a regular expression or a fixed string
 * depending on RegExpFlag, are written to the named event log with EventType, and the file name is
 * used as the event source. GetFilter builds a new filter on each call, bound to filterData.
 * filterData writes through a writer that is created lazily and cached. Changing EventLogName
 * drops a cached writer for a different log, so the next write opens the new log. Modified is
 * excluded from XML serialization.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

using drabevan.EventRedirector.EventLog;
using drabevan.EventRedirector.LogFile;

namespace drabevan.EventRedirector.Model
{
    public class EventLogRedirector : ModelItem
    {
        private String name_ = "新規イベントログ定義";
        private String linePattern_ = "";
        private bool regexpFlag_ = false;
        /// <summary>
        /// By default, entries go to the Application log as Information entries.
        /// </summary>
        private String eventLogName_ = "Application";
        // 標準で情報ログ
        private EventLogEntryType eventEntryType_ = EventLogEntryType.Information;

        private EventLogWriter logWriter_ ;
        private bool modified_;

        // アクセッサ
        //===============================
        public String Name
        {
            get { return name_; }
            set { name_ = value; }
        }
        public String LinePattern
        {
            get { return linePattern_; }
            set { linePattern_ = value; }
        }
        public bool RegExpFlag
        {
            get { return regexpFlag_; }
            set { regexpFlag_ = value; }
        }
        public String EventLogName
        {
            get { return eventLogName_; }
            set {
                eventLogName_ = value;
                // The cached writer is dropped only when the new name differs from the log it was
                // opened for. Setting the same name again keeps it.
                if (logWriter_ != null && logWriter_.LogName != value)
                {
                    logWriter_ = null;
                }
            }
        }
        public EventLogEntryType EventType
        {
            get { return eventEntryType_; }
            set { eventEntryType_ = value; }
        }
        public String LogDisplayName
        {
            get {
                try
                {
                    // Opens the log only to read its display name. If that throws
                    // InvalidOperationException, the raw log name is shown instead.
                    using (System.Diagnostics.EventLog log = new System.Diagnostics.EventLog(EventLogName))
                    {
                        return log.LogDisplayName;
                    }
                }
                catch (InvalidOperationException)
                {
                    return EventLogName;
                }
            }
        }

        [XmlIgnore]
        public bool Modified
        {
            get { return modified_; }
            set { modified_ = value; }
        }

        /// <summary>
        /// フィルタを返します。
        /// ロガーから呼び出されます。
        /// </summary>
        /// <returns>このリダイレクトが保持するフィルタインスタンス</returns>
        public LogDataFilter GetFilter()
        {
            if (this.regexpFlag_)
            {
                // A new filter is returned on each call, built from the pattern and flag in effect
                // at that moment. Later edits do not reach filters already handed out.
                return new RegExLogDataFilter(this.linePattern_, new FilterHandler(filterData));
            }
            else
            {
                return new FixStrLogDataFilter(linePattern_, new FilterHandler(filterData));
            }
        }

        /// <summary>
        /// イベントログライターを取得します。
        /// デフォルトイベントライターはシステムイベントログに出力するように設定されています
        /// </summary>
        /// <returns>このリダイレクトが保持するライター</returns>
        public EventLogWriter GetWriter()
        {
            if (logWriter_ == null)
            {
                logWriter_ = new EventLogWriter(this.eventLogName_);
            }
            return logWriter_;
        }

        private void filterData(string fileName, string lineData)
        {
            // The file name becomes the event source and the matched line becomes the message.
            GetWriter().Write(EventType, fileName, lineData);
        }
    }
}
