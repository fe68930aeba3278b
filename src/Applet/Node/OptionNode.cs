/*
 * Tree node that builds the edit-panel control shown when selected.
 */
using System.Windows.Forms;

namespace drabevan.EventRedirector.Applet.Node
{
    public abstract class OptionNode : TreeNode
    {
        public abstract System.Windows.Forms.Control getEditControl();
    }
}
