/*
 * XML-serialized definition of one watched location: its directory, file pattern, poll interval
 * and the EventLogRedirectors applied to it. Modified covers its own list edits and any dirty
 * redirector. Setting Monitor to true creates a FileChecker from the current settings on first use
 * and switches it on. Each reported write is then read from its offset by a new LogFileReader that
 * carries one filter per redirector.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using drabevan.EventRedirector.FileCheck;
using drabevan.EventRedirector.LogFile;

namespace drabevan.EventRedirector.Model {
    public class LogFileChecker : ModelItem {
        private string name_ = "新規ログファイル監視定義";
        private string description_ = "ToDo: ディレクトリ，ファイル名を指定して下さい。";
        /// <summary>
        /// Taken from the process's current directory when the object is built.
        /// </summary>
        private string directoryPath_ = Environment.CurrentDirectory;
        private string filePattern_ = "*.log";
        private List<EventLogRedirector> redirectors_ = new List<EventLogRedirector>();
        /// <summary>
        /// 0 selects the watcher-only checker in FileCheckerFactory, and only positive values add
        /// polling.
        /// </summary>
        private int checkInterval_ = 0;
        public string Name {
            get { return name_; }
            set { this.name_ = value; }
        }
        public string Description {
            get { return description_; }
            set { this.description_ = value; }
        }
        public string DirectoryPath {
            get { return this.directoryPath_; }
            set { this.directoryPath_ = value; }
        }
        public string FilePattern {
            get { return this.filePattern_; }
            set { this.filePattern_ = value; }
        }
        /// <summary>
        /// The getter returns a copy, so changing the array does not alter the list. The setter
        /// replaces the whole list.
        /// </summary>
        [XmlArray("Redirectors", IsNullable=true)]
        [XmlArrayItem("Redirector")]
        public EventLogRedirector[] Redirectors {
            get { return redirectors_.ToArray(); }
            set {
                redirectors_.Clear();
                redirectors_.AddRange(value);
            }
        }

        public int CheckInterval {
            get { return checkInterval_; }
            set { this.checkInterval_ = value; }
        }

        /// <summary>
        /// Property setters leave modified_ alone, and only these list edits set it.
        /// </summary>
        public void AddRedirector(EventLogRedirector redirector) {
            redirectors_.Add(redirector);
            modified_ = true;
        }

        public void RemoveRedirector(EventLogRedirector redirector) {
            redirectors_.Remove(redirector);
            modified_ = true;
        }

        /// <summary>
        /// True if this object or any redirector is dirty. Setting true marks only this object,
        /// while setting false also clears every redirector, so one reset after saving cleans the
        /// whole branch.
        /// </summary>
        [XmlIgnoreAttribute]
        public bool Modified {
            get {
                if(modified_) { return true; }
                foreach(EventLogRedirector elr in redirectors_) {
                    if(elr.Modified) { return true; }
                }
                return false;
            }
            set {
                this.modified_ = value;
                if(!value) {
                    redirectors_.ForEach(delegate(EventLogRedirector elr) {
                        elr.Modified = false;
                    }
                    );
                }
            }
        }

        private bool modified_ = false;

        private FileChecker fileChecker_;
        [XmlIgnoreAttribute]
        public bool Monitor {
            set {
                if(value == true) {
                    startMonitor();
                } else {
                    stopMonitor();
                }
            }
        }

        /// <summary>
        /// The checker is built once and reused, so changes to DirectoryPath, FilePattern or
        /// CheckInterval made after the first start do not reach it.
        /// </summary>
        private void startMonitor() {
            if(this.fileChecker_ == null) {
                this.fileChecker_ =
                    FileCheckerFactory.createFileChecker(this.directoryPath_, this.filePattern_, this.checkInterval_);
                this.fileChecker_.FileWritten += new FileChecker.FileWrittenHandler(onFileChange);
            }
            this.fileChecker_.Monitor = true;
        }

        /// <summary>
        /// Stopping only pauses the checker. It is kept and not disposed, so a later start resumes
        /// the same one.
        /// </summary>
        private void stopMonitor() {
            if(this.fileChecker_ != null) {
                this.fileChecker_.Monitor = false;
            }
        }


        /// <summary>
        /// ファイル変更時のイベントハンドラ
        /// </summary>
        /// <param name="path">ファイル_パス</param>
        /// <param name="offset">ファイルオフセット</param>
        private void onFileChange(FileChecker source, string path, long offset) {
            // Runs on the checker's thread for each reported write. Filters are fetched from the
            // redirectors on every call, in list order, so redirector edits apply to the next
            // write.
            LogFileReader lfr = new LogFileReader(path, offset);
            redirectors_.ForEach(delegate(EventLogRedirector elr) {
                lfr.AddFilter(elr.GetFilter());
            }
            );
            lfr.ReadData();
        }
    }
}
