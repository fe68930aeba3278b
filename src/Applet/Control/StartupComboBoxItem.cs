/*
 * Fixed pair of a display title and a ServiceStartMode. StartupComboBox shows Title through
 * DisplayMember and reads Value back for the selection.
 */
using System.ServiceProcess;

namespace drabevan.EventRedirector.Applet.Control {
    class StartupComboBoxItem {
        private string title_;
        private ServiceStartMode value_;

        public string Title {
            get { return title_; }
        }
        public ServiceStartMode Value {
            get { return value_; }
        }

        public StartupComboBoxItem(string title, ServiceStartMode value) {
            title_ = title;
            value_ = value;
        }
    }
}
