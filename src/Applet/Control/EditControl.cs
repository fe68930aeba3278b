/*
 * Contract for edit panels that copy control values back into the model.
 */
namespace drabevan.EventRedirector.Applet.Control {
    public interface EditControl {
        void updateComponentData();
        void updateComponentStatus();
    }
}
