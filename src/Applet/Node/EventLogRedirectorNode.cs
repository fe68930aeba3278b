/*
 * Tree node wrapping one EventLogRedirector model. Its caption is copied from the model's name
 * when the node is built, and each getEditControl call builds a new edit panel bound to this node.
 */
using System.Windows.Forms;
using drabevan.EventRedirector.Model;
using drabevan.EventRedirector.Applet.Control;

namespace drabevan.EventRedirector.Applet.Node {
    public class EventLogRedirectorNode : OptionNode {
        /// <summary>
        /// Without an argument, a fresh default model is created.
        /// </summary>
        public EventLogRedirectorNode()
            : this(new EventLogRedirector()) {
        }
        public EventLogRedirectorNode(EventLogRedirector redirector) {
            redirector_ = redirector;
            this.Text = redirector_.Name;
        }
        private EventLogRedirector redirector_;

        public EventLogRedirector Model {
            get { return redirector_; }
        }

        public override System.Windows.Forms.Control getEditControl() {
            return new EventLogRedirectorControl(this);
        }
    }
}
