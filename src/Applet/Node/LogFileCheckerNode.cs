/*
 * Tree node wrapping one LogFileChecker, whose child nodes are EventLogRedirectorNodes.
 * AddChildNode and RemoveChildNode change the tree and the checker together so both stay in step.
 * Each getEditControl call builds a new LogFileCheckerControl bound to this node.
 */
using System.Windows.Forms;
using drabevan.EventRedirector.Model;
using drabevan.EventRedirector.Applet.Control;

namespace drabevan.EventRedirector.Applet.Node
{
    public class LogFileCheckerNode : OptionNode
    {
        /// <summary>
        /// Starts from a new, empty checker.
        /// </summary>
        public LogFileCheckerNode() : this(new LogFileChecker())
        {
        }

        public LogFileCheckerNode(LogFileChecker checker)
        {
            checker_ = checker;
            // Text and tooltip are copied once, here, and do not follow later changes to the
            // model.
            this.Text = checker_.Name;
            this.ToolTipText = checker.Description;
        }

        public override System.Windows.Forms.Control getEditControl()
        {
            return new LogFileCheckerControl(this);
        }

        /// <summary>
        /// Matches children by model reference. Every match is selected in turn, so the last one
        /// wins; the node must be in a TreeView.
        /// </summary>
        public void SelectChildNode(EventLogRedirector redirector)
        {
            foreach (TreeNode node in Nodes)
            {
                EventLogRedirectorNode src = node as EventLogRedirectorNode;
                if ((src != null) && (src.Model == redirector))
                {
                    src.TreeView.SelectedNode = src;
                }
            }
        }

        public void AddChildNode(EventLogRedirectorNode node)
        {
            this.Nodes.Add(node);
            this.Model.AddRedirector(node.Model);
        }

        /// <summary>
        /// Enumerates a copy of Nodes, since matching children are removed from Nodes.
        /// </summary>
        public void RemoveChildNode(EventLogRedirector redirector)
        {
            foreach (TreeNode node in new System.Collections.ArrayList(Nodes))
            {
                EventLogRedirectorNode src = node as EventLogRedirectorNode;
                if ((src != null) && (src.Model == redirector))
                {
                    this.Nodes.Remove(src);
                    // Removes the redirector from the model once for each matching child node.
                    this.Model.RemoveRedirector(redirector);
                }
            }
        }

        public LogFileChecker Model
        {
            get { return checker_; }
        }

        private LogFileChecker checker_;
    }
}
