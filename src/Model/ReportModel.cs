/*
 * Root of the saved configuration, written by XmlSerializer as an EventRedirector element holding
 * one LogFileChecker element per checker. Deserialize loads a given path or the default path under
 * the common application data folder, and it returns an empty model when the file is missing. It
 * records the path so Save writes back to it. Modified combines the model's own flag with every
 * checker's, and those include their redirectors.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace drabevan.EventRedirector.Model {
    [XmlRoot("EventRedirector")]
    public class ReportModel : ModelItem {
        private static string defaultConfigFile_ = "EventRedirector\\EventRedirector.xml";
        private List<LogFileChecker> fileCheckers_= new List<LogFileChecker>();
        /// <summary>
        /// With XmlElement on the array, the checkers are written directly under the root with no
        /// wrapper element. The getter returns a copy of the list.
        /// </summary>
        [XmlElement(ElementName="LogFileChecker")]
        public LogFileChecker[] LogFileCheckers {
            get { return fileCheckers_.ToArray(); }
            set {
                fileCheckers_.Clear();
                fileCheckers_.AddRange(value);
            }
        }
        public void AddChecker(LogFileChecker checker) {
            fileCheckers_.Add(checker);
            modified_ = true;
        }

        public void RemoveChecker(LogFileChecker checker) {
            fileCheckers_.Remove(checker);
            modified_ = true;
        }

        /// <summary>
        /// Walks the live list, not a copy.
        /// </summary>
        public void ForEach(Action<LogFileChecker> action) {
            fileCheckers_.ForEach(action);
        }

        [XmlIgnoreAttribute]
        public static string DefaultConfigFilePath {
            get {
                string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Example: a common data folder X yields X\EventRedirector\EventRedirector.xml.
                return Path.GetFullPath(Path.Combine(commonAppData, defaultConfigFile_));
            }
        }

        private string sourceFile_;
        [XmlIgnoreAttribute]
        public string SourceFilePath {
            get { return this.sourceFile_; }
            set { this.sourceFile_ = value; }
        }

        /// <summary>
        /// The target folder is created first because opening a StreamWriter in a missing folder
        /// fails. An existing file is overwritten.
        /// </summary>
        public void Serialize(string filePath) {
            string directory = Path.GetDirectoryName(filePath);
            if(!Directory.Exists(directory)) {
                Directory.CreateDirectory(directory);
            }
            XmlSerializer serializer = new XmlSerializer(typeof(ReportModel));
            // The writer is closed even when Serialize throws.
            using(TextWriter writer = new StreamWriter(filePath)) {
                serializer.Serialize(writer, this);
            }
        }
        public static ReportModel Deserialize() {
            return Deserialize(null);
        }
        /// <summary>
        /// A missing file is not an error: the empty model still records the path, so the first
        /// Save creates the file there.
        /// </summary>
        public static ReportModel Deserialize(string filePath) {
            if(filePath == null) { filePath = ReportModel.DefaultConfigFilePath; }
            ReportModel model = null;
            if(!File.Exists(filePath)) {
                model = new ReportModel();
            } else {
                XmlSerializer deserializer = new XmlSerializer(typeof(ReportModel));
                using(TextReader reader = new StreamReader(filePath)) {
                    model = (ReportModel)deserializer.Deserialize(reader);
                }
            }
            model.sourceFile_ = filePath;
            return model;
        }

        /// <summary>
        /// Needs a source path, which only Deserialize or SourceFilePath sets.
        /// </summary>
        public void Save() {
            this.Serialize(this.sourceFile_);
        }
        private bool modified_;
        [XmlIgnoreAttribute]
        public bool Modified {
            get {
                if(modified_) { return modified_; }
                foreach(LogFileChecker ckr in fileCheckers_) {
                    if(ckr.Modified) { return true; }
                }
                return false;
            }
            // Setting false cascades through every checker down to their redirectors, while
            // setting true marks only this object.
            set {
                this.modified_ = value;
                if(!value) {
                    fileCheckers_.ForEach(delegate(LogFileChecker ckr) {
                        ckr.Modified = false;
                    }
                    );
                }
            }
        }
    }
}
