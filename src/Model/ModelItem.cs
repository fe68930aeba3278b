/*
 * Dirty flag shared by models, where containers combine their children's flags with their own.
 */
namespace drabevan.EventRedirector.Model {
    public interface ModelItem {
        bool Modified { get; set; }
    }
}
