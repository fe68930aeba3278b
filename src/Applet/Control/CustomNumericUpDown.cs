/*
 * Replaces the inherited TextChanged with an event kept in its own delegate and raised from
 * OnTextBoxTextChanged, before base handling. Handlers attached through a NumericUpDown-typed
 * reference reach the base event instead.
 */
using System;
using System.Windows.Forms;

namespace drabevan.EventRedirector.Applet.Control {
    public class CustomNumericUpDown : NumericUpDown {
        public new event EventHandler TextChanged {
            add {
                textChangedHandler_ += value;
            }
            remove {
                textChangedHandler_ -= value;
            }
        }
        private EventHandler textChangedHandler_;
        protected override void OnTextBoxTextChanged(object source, EventArgs e) {
            if (textChangedHandler_ != null) {
                textChangedHandler_.Invoke(source, e);
            }
            base.OnTextBoxTextChanged(source, e);
        }
    }
}
