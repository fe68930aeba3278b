/*
 * Watches one directory and file pattern with a FileSystemWatcher limited to last-write changes,
 * and keeps each file's last known size in a map keyed by full path. When a file has grown, it
 * raises FileWritten with the old size as the offset, so only appended bytes are read. The map is
 * shared with the polling subclass, which uses the same lock.
 */
using System.IO;
using System.Collections.Generic;

namespace drabevan.EventRedirector.FileCheck {
    internal class FileCheckerImpl : FileChecker {
        protected class FileCheckElement {
            public string filePath;
            public long lastSize;
            public FileCheckElement(string filePath) {
                this.filePath = filePath; lastSize = 0;
            }
        }
        /// <summary>
        /// The underlying Dictionary Add throws on a path already present, so both Add helpers suit
        /// only new keys. Get adds a zero-size entry for an unknown path.
        /// </summary>
        protected class FileMap : Dictionary<string, FileCheckElement> {
            public FileCheckElement Add(string path) {
                FileCheckElement element = new FileCheckElement(path);
                this.Add(path, element);
                return element;
            }
            public FileCheckElement Add(FileInfo fi) {
                string path = fi.FullName;
                FileCheckElement element = new FileCheckElement(path);
                element.lastSize = fi.Length;
                this.Add(path, element);
                return element;
            }
            public FileCheckElement Get(string path) {
                FileCheckElement element;
                if(!this.TryGetValue(path, out element)) {
                    element = Add(path);
                }
                return element;
            }
        }

        /// <summary>
        /// ファイル監視ウォッチャ
        /// </summary>
        private FileSystemWatcher fsWatcher_;

        /// <summary>
        /// 監視対象ファイルマップ
        /// </summary>
        protected FileMap fileMap_ = new FileMap();

        /// <summary>
        /// Existing files are seeded at their current length, so content present before
        /// construction is never reported. A matching file that appears later starts at 0 and is
        /// reported from its first byte. GetFiles does not search subdirectories.
        /// </summary>
        internal FileCheckerImpl(string directoryPath, string filePattern) {
            fsWatcher_ = new FileSystemWatcher(directoryPath, filePattern);
            fsWatcher_.Changed += new FileSystemEventHandler(onFileChange);
            fsWatcher_.NotifyFilter = NotifyFilters.LastWrite;

            DirectoryInfo di = new DirectoryInfo(directoryPath);
            foreach (FileInfo fi in di.GetFiles(filePattern)) {
                fileMap_.Add(fi);
            }
        }


        /// <summary>
        /// Raising is switched off before disposing. The watcher is then null, so Monitor must not
        /// be used after Dispose.
        /// </summary>
        public override void Dispose() {
            fsWatcher_.EnableRaisingEvents = false;
            fsWatcher_.Dispose();
            fsWatcher_ = null;

            fileMap_.Clear();
        }

        public override bool Monitor {
            get {
                return fsWatcher_.EnableRaisingEvents;
            }
            set {
                fsWatcher_.EnableRaisingEvents = value;
            }
        }

        /// <summary>
        /// Runs on the watcher's thread. Example: a stored size of 100 and a new size of 150 raises
        /// FileWritten(path, 100) and stores 150. A truncation to 20 raises nothing and stores 20,
        /// so later growth is measured from there.
        /// </summary>
        private void onFileChange(object source, FileSystemEventArgs e) {
            lock(fileMap_) {
                FileCheckElement element = fileMap_.Get(e.FullPath);
                long newSize = new FileInfo(e.FullPath).Length;
                if(element.lastSize < newSize) {
                    FileWritten.Invoke(this, e.FullPath, element.lastSize);
                }
                element.lastSize = newSize;
            }
        }
    }
}
