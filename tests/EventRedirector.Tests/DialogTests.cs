using System.IO;
using System.Linq;
using System.Windows.Forms;
using drabevan.EventRedirector.Applet;
using drabevan.EventRedirector.Model;
using Xunit;

namespace drabevan.EventRedirector.Tests
{
    public class DialogTests
    {
        internal static string NewConfigFile()
        {
            ReportModel model = new ReportModel();
            LogFileChecker checker = new LogFileChecker();
            checker.Name = "web";
            EventLogRedirector redirector = new EventLogRedirector();
            redirector.Name = "errors";
            checker.AddRedirector(redirector);
            model.AddChecker(checker);
            LogFileChecker other = new LogFileChecker();
            other.Name = "db";
            model.AddChecker(other);
            string path = Path.Combine(Path.GetTempPath(), "evr-" + System.Guid.NewGuid().ToString("N"), "config.xml");
            model.Serialize(path);
            return path;
        }

        internal static CplApplForm Open(string configFile)
        {
            CplApplForm form = new CplApplForm(configFile);
            form.Show();
            Application.DoEvents();
            return form;
        }

        internal static T Find<T>(System.Windows.Forms.Control parent, string name) where T : System.Windows.Forms.Control
        {
            return (T)parent.Controls.Find(name, true).First();
        }

        [Fact]
        public void OpensOnTheConfigFileAndShowsTheTree()
        {
            using (CplApplForm form = Open(NewConfigFile()))
            {
                TreeView tree = Find<TreeView>(form, "treeOption");
                Assert.Single(tree.Nodes);
                TreeNode service = tree.Nodes[0];
                Assert.Equal(new[] { "web", "db" }, service.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                Assert.Equal(new[] { "errors" }, service.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                Assert.Empty(service.Nodes[1].Nodes);
            }
        }
    }
}
