/*
 * Drives the settings form through its named controls as a user would: clicking buttons, typing
 * into fields and answering modal prompts, then checking the tree, the service's registry key and
 * the saved config file. The constructor points the service key at the built service executable
 * with manual start, and Dispose puts back whatever was there before. Open, Select and Click pump
 * pending messages with Application.DoEvents, so the form's handlers have run before each
 * assertion. Answer has to be armed before the click that opens a prompt, because that click does
 * not return until the prompt closes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using drabevan.EventRedirector.Applet;
using drabevan.EventRedirector.Applet.Node;
using drabevan.EventRedirector.Model;
using Microsoft.Win32;
using Xunit;

namespace drabevan.EventRedirector.Tests
{
    /// <summary>
    /// The settings dialog as its Main creates it, with the service installed in the registry as
    /// the sc stand-in does; each test puts back the key it found.
    /// </summary>
    public class DialogTests : IDisposable
    {
        /// <summary>
        /// Ends in "Event Redirector", the same name the service gives itself as ServiceName.
        /// </summary>
        const string ServiceKey = "SYSTEM\\CurrentControlSet\\Services\\Event Redirector";
        /// <summary>
        /// Tells Dispose whether to delete the whole key or to write the saved values back into it.
        /// </summary>
        readonly bool keyExisted_;
        /// <summary>
        /// Each is null when that value was absent before the test ran.
        /// </summary>
        readonly object savedImagePath_, savedStart_;

        public DialogTests()
        {
            // Checked before CreateSubKey, which would otherwise make the key exist.
            keyExisted_ = Registry.LocalMachine.OpenSubKey(ServiceKey) != null;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ServiceKey))
            {
                savedImagePath_ = key.GetValue("ImagePath");
                savedStart_ = key.GetValue("Start");
                // Points at the service executable in the test output folder, so a start from the
                // dialog runs the service that was just built.
                key.SetValue("ImagePath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EventRedirector.exe"));
                // 3 is demand start, which the dialog shows as "手動";
                // ApplySavesTheStartUpModeToTheRegistry relies on this starting value.
                key.SetValue("Start", 3, RegistryValueKind.DWord);
            }
        }

        public void Dispose()
        {
            if (!keyExisted_)
            {
                // The test created the key itself, so the whole key is deleted rather than reset.
                Registry.LocalMachine.DeleteSubKeyTree(ServiceKey);
                return;
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ServiceKey))
            {
                // A value that was absent is written back as an empty ImagePath or a Start of 3,
                // not left missing.
                key.SetValue("ImagePath", savedImagePath_ ?? "");
                key.SetValue("Start", savedStart_ ?? 3, RegistryValueKind.DWord);
            }
        }

        static int StartValue()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServiceKey))
            {
                // Start is written as a DWord, so it reads back as a boxed int.
                return (int)key.GetValue("Start");
            }
        }

        /// <summary>
        /// Builds two checkers, "web" with one redirector "errors" and "db" with none, in that
        /// order. The tree tests expect exactly this shape, and each call uses a folder path of its
        /// own.
        /// </summary>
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
            string path = Path.Combine(EventLogAssert.NewFolder(), "config.xml");
            model.Serialize(path);
            return path;
        }

        static CplApplForm Open(string configFile)
        {
            // Show followed by DoEvents lets the form's load and layout handlers run, so the tree
            // is filled before the first lookup.
            CplApplForm form = new CplApplForm(configFile);
            form.Show();
            Application.DoEvents();
            return form;
        }

        static T Find<T>(System.Windows.Forms.Control parent, string name) where T : System.Windows.Forms.Control
        {
            // Searches all nested children. First throws when no control has the name, which fails
            // the test at the lookup itself.
            return (T)parent.Controls.Find(name, true).First();
        }

        static TreeNode ServiceNode(CplApplForm form)
        {
            // The tree's single root is the service node, and the checkers are its children.
            return Find<TreeView>(form, "treeOption").Nodes[0];
        }

        static void Select(CplApplForm form, TreeNode node)
        {
            Find<TreeView>(form, "treeOption").SelectedNode = node;
            Application.DoEvents();
        }

        /// <summary>
        /// Runs the form's idle handler, which enables the buttons, then clicks as a user would.
        /// </summary>
        static void Click(CplApplForm form, string button, System.Windows.Forms.Control within = null)
        {
            // The handler is private, so it is reached by reflection; calling it first brings the
            // buttons' enabled state up to date with edits made just before the click.
            typeof(CplApplForm).GetMethod("onIdle", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { null, EventArgs.Empty });
            Button b = Find<Button>(within ?? form, button);
            // PerformClick does nothing on a disabled button, so without this check a missing
            // click would only show up as a later, less clear failure.
            Assert.True(b.Enabled, button + " is disabled");
            b.PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// Answers the next modal prompt that the dialog shows.
        /// </summary>
        static void Answer(Action<Form> answer)
        {
            // A Windows Forms timer ticks on the UI thread, and it keeps ticking inside the nested
            // message loop of a message box or file dialog. That lets it answer the prompt while
            // the test is blocked in the click that opened it.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate {
                // Leaves out the settings form itself, which is modal when the test opens it with
                // ShowDialog.
                Form prompt = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && !(f is CplApplForm));
                if (prompt != null)
                {
                    // Disposed at the first prompt found, so each Answer handles exactly one
                    // prompt.
                    timer.Dispose();
                    answer(prompt);
                }
            };
            timer.Start();
        }

        static Action<Form> Press(string button)
        {
            // Matches the button by its caption, such as "OK", "Cancel", "Yes" or "No".
            return prompt => prompt.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
        }

        /// <summary>
        /// Types a file name into a file dialog and presses its Save or Open button.
        /// </summary>
        static Action<Form> ChooseFile(string path, string button)
        {
            return prompt => {
                // The file-name box is the editable combo box; list-only combos, such as a
                // file-type list, use a different DropDownStyle.
                prompt.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                Press(button)(prompt);
            };
        }

        [Fact]
        public void OpensOnTheConfigFileAndShowsTheTree()
        {
            using (CplApplForm form = Open(NewConfigFile()))
            {
                TreeView tree = Find<TreeView>(form, "treeOption");
                Assert.Single(tree.Nodes);
                TreeNode service = tree.Nodes[0];
                Assert.Equal("Event Redirector", service.Text);
                // The children keep the order the checkers were added to the model: "web", then
                // "db".
                Assert.Equal(new[] { "web", "db" }, service.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                Assert.Equal(new[] { "errors" }, service.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                Assert.Empty(service.Nodes[1].Nodes);
            }
        }

        [Fact]
        public void ServicePageStartsPausesContinuesAndStopsTheService()
        {
            string dir;
            string path = EventLogAssert.NewLogFile(out dir);
            // The service loads ReportModel.Deserialize() with no path, so the checker over dir
            // has to be in the default configuration. The config file passed to Open only fills
            // the tree.
            ReportModel model = new ReportModel();
            model.AddChecker(LogFileCheckerTests.NewChecker(dir, 0));
            using (new DefaultConfigFile(model))
            using (CplApplForm form = Open(NewConfigFile()))
            {
                Select(form, ServiceNode(form));
                Label status = Find<Label>(form, "lblStatus");
                // With no host process behind the lock file, the status reads as stopped.
                Assert.Equal("停止", status.Text);
                try
                {
                    Click(form, "btnStart");
                    Assert.Equal("開始", status.Text);
                    // Running comes with the host's process; its watcher starts a moment later.
                    for (int i = 0; i < 30 && EventLogAssert.Entries("Application", Path.GetFileName(path)).Count == 0; i++)
                    {
                        // Retries up to 30 times at 500 ms each, about 15 seconds. It appends a
                        // fresh line each time, because a line written before the watcher starts
                        // is not reported. "E1 …" matches the "^E[0-9]+ " redirector of
                        // NewChecker.
                        EventLogAssert.Append(path, "E1 from the service");
                        System.Threading.Thread.Sleep(500);
                    }
                    Assert.NotEmpty(EventLogAssert.Entries("Application", Path.GetFileName(path)));
                    Click(form, "btnPause");
                    Assert.Equal("一時停止", status.Text);
                    Click(form, "btnContinue");
                    Assert.Equal("開始", status.Text);
                }
                finally
                {
                    // Stopping in finally means a failed assertion does not leave the host running
                    // into later tests, which share the event log.
                    Click(form, "btnStop");
                }
                Assert.Equal("停止", status.Text);
            }
        }

        [Fact]
        public void ApplySavesTheStartUpModeToTheRegistry()
        {
            using (CplApplForm form = Open(NewConfigFile()))
            {
                Select(form, ServiceNode(form));
                ComboBox startUp = Find<ComboBox>(form, "cmbStartUp");
                Assert.Equal("手動", startUp.Text);
                // Index 0 is written as Start 2, automatic start, when Apply is pressed.
                startUp.SelectedIndex = 0;
                Click(form, "btnApply");
                Assert.Equal(2, StartValue());
            }
        }

        [Fact]
        public void AddsALogCheckerAndRemovesTheSelectedOneAfterConfirmation()
        {
            string config = NewConfigFile();
            using (CplApplForm form = Open(config))
            {
                Click(form, "btnAdd");
                // The added checker goes after "web" and "db", at index 2.
                TreeNode added = ServiceNode(form).Nodes[2];
                Assert.Equal("新規ログファイル監視定義", added.Text);
                Assert.Same(added, Find<TreeView>(form, "treeOption").SelectedNode);

                Select(form, ServiceNode(form).Nodes[0]);
                // Cancel on the confirmation keeps all three checkers; the later OK removes only
                // the selected "web".
                Answer(Press("Cancel"));
                Click(form, "btnRemove");
                Assert.Equal(3, ServiceNode(form).Nodes.Count);
                Answer(Press("OK"));
                Click(form, "btnRemove");
                Assert.Equal(new[] { "db", "新規ログファイル監視定義" },
                    ServiceNode(form).Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());

                // Only Apply writes the file, and the saved order matches the tree's order.
                Click(form, "btnApply");
                Assert.Equal(new[] { "db", "新規ログファイル監視定義" },
                    ReportModel.Deserialize(config).LogFileCheckers.Select(c => c.Name).ToArray());
            }
        }

        [Fact]
        public void CheckerPageEditsTheCheckerAndItsRedirectors()
        {
            string config = NewConfigFile();
            using (CplApplForm form = Open(config))
            {
                TreeNode checker = ServiceNode(form).Nodes[0];
                Select(form, checker);
                Find<TextBox>(form, "txtName").Text = "web2";
                // The tree label follows the name field as it is typed, before any Apply.
                Assert.Equal("web2", checker.Text);
                Find<TextBox>(form, "txtDescription").Text = "access logs";
                // Picks "Personal" among the children of the folder dialog's first root node, and
                // the chosen path lands in txtDirectory.
                Answer(prompt => {
                    TreeView folders = prompt.Controls.OfType<TreeView>().First();
                    folders.SelectedNode = folders.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "Personal");
                    Press("OK")(prompt);
                });
                Find<Button>(form, "btnDirectory").PerformClick();
                Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Find<TextBox>(form, "txtDirectory").Text);
                Find<TextBox>(form, "txtLogFile").Text = "access*.log";
                Find<CheckBox>(form, "chkUseTimer").Checked = true;
                // Saved as CheckInterval 5 because the timer box is ticked.
                Find<NumericUpDown>(form, "numInterval").Value = 5;

                Panel page = Find<Panel>(form, "panelEdit");
                // The edit page has its own btnAdd. Searching within the page finds that button
                // rather than the form's button of the same name.
                Click(form, "btnAdd", page);
                // "errors" plus the new redirector gives two nodes, and the new one is selected.
                Assert.Equal(2, checker.Nodes.Count);
                Assert.Same(checker.Nodes[1], Find<TreeView>(form, "treeOption").SelectedNode);

                // Selecting the checker again brings back its page, where the redirector list is
                // filled.
                Select(form, checker);
                ListBox redirectors = Find<ListBox>(form, "lstRedirectors");
                redirectors.SelectedIndex = 0;
                Answer(Press("OK"));
                // OK confirms deleting "errors", the first entry, which leaves only the new
                // redirector.
                Click(form, "btnDelete", page);
                Assert.Equal(new[] { "新規イベントログ定義" }, checker.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                redirectors.SelectedIndex = 0;
                // OnMouseDoubleClick is protected, so it is reached by reflection. Double-clicking
                // an entry selects that redirector's node in the tree.
                typeof(ListBox).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(redirectors, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0) });
                Assert.Same(checker.Nodes[0], Find<TreeView>(form, "treeOption").SelectedNode);

                Click(form, "btnApply");
                LogFileChecker saved = ReportModel.Deserialize(config).LogFileCheckers[0];
                Assert.Equal(new[] { "web2", "access logs", Environment.GetFolderPath(Environment.SpecialFolder.Personal), "access*.log" },
                    new[] { saved.Name, saved.Description, saved.DirectoryPath, saved.FilePattern });
                Assert.Equal(5, saved.CheckInterval);
                Assert.Equal(new[] { "新規イベントログ定義" }, saved.Redirectors.Select(r => r.Name).ToArray());
            }

            // A stored interval below the page's range, meaning no periodic check, still opens.
            LogFileChecker unpolled = new LogFileChecker();
            unpolled.CheckInterval = -1;
            // Builds the page straight from a node without a form, and the using disposes the
            // page.
            using (System.Windows.Forms.Control page = new LogFileCheckerNode(unpolled).getEditControl())
            {
                Assert.False(Find<CheckBox>(page, "chkUseTimer").Checked);
                Assert.Equal(0, Find<NumericUpDown>(page, "numInterval").Value);
            }
        }

        [Fact]
        public void RedirectorPageEditsTheRedirector()
        {
            // On a new machine Mono's file-backed event log has no log until a source is made.
            if (!System.Diagnostics.EventLog.SourceExists("EventRedirector.Tests"))
            {
                // Creating the source also makes the Application log exist, so the log-name list
                // can offer it.
                System.Diagnostics.EventLog.CreateEventSource("EventRedirector.Tests", "Application");
            }
            string config = NewConfigFile();
            using (CplApplForm form = Open(config))
            {
                TreeNode redirector = ServiceNode(form).Nodes[0].Nodes[0];
                Select(form, redirector);
                Find<TextBox>(form, "txtName").Text = "fatal";
                Assert.Equal("fatal", redirector.Text);
                Find<TextBox>(form, "txtLinePattern").Text = "^F[0-9]+";
                Find<CheckBox>(form, "chkRegExp").Checked = true;
                Find<RadioButton>(form, "radioLogError").Checked = true;
                ComboBox logName = Find<ComboBox>(form, "cmbEventLogName");
                // The list items are EventLog objects, so the log is picked by its Log property.
                logName.SelectedItem = logName.Items.Cast<System.Diagnostics.EventLog>().First(l => l.Log == "Application");
                Click(form, "btnApply");
                EventLogRedirector saved = ReportModel.Deserialize(config).LogFileCheckers[0].Redirectors[0];
                // Apply saves name, line pattern and log name as they were set on the page.
                Assert.Equal(new[] { "fatal", "^F[0-9]+", "Application" }, new[] { saved.Name, saved.LinePattern, saved.EventLogName });
                Assert.True(saved.RegExpFlag);
                Assert.Equal(EventLogEntryType.Error, saved.EventType);

                // Typing clears the list's selection.
                logName.SelectedIndex = -1;
                // A typed name is saved as it stands, even though it is not one of the listed
                // logs.
                logName.Text = "MyLog";
                Click(form, "btnApply");
                Assert.Equal("MyLog", ReportModel.Deserialize(config).LogFileCheckers[0].Redirectors[0].EventLogName);
            }
        }

        [Fact]
        public void OkSavesAndClosesAndCancelAsksBeforeDiscarding()
        {
            string config = NewConfigFile();
            using (CplApplForm form = Open(config))
            {
                Click(form, "btnAdd");
                // No on the discard prompt keeps the form open. OK then saves the added checker,
                // which makes three.
                Answer(Press("No"));
                Click(form, "btnCancel");
                Assert.True(form.Visible);
                Click(form, "btnOk");
                Assert.False(form.Visible);
                Assert.Equal(3, ReportModel.Deserialize(config).LogFileCheckers.Length);
            }
            using (CplApplForm form = Open(config))
            {
                Click(form, "btnAdd");
                // Yes closes without saving, so the file still holds the three checkers from the
                // first round.
                Answer(Press("Yes"));
                Click(form, "btnCancel");
                Assert.False(form.Visible);
                Assert.Equal(3, ReportModel.Deserialize(config).LogFileCheckers.Length);
            }

            // Without the service installed, the closing prompt and saving rest on the config.
            ServiceNode uninstalled = new ServiceNode(null, ReportModel.Deserialize(config));
            // A freshly loaded model reads as unmodified; adding a checker flips DataModified, and
            // SaveData writes four checkers.
            Assert.False(uninstalled.DataModified);
            uninstalled.Model.AddChecker(new LogFileChecker());
            Assert.True(uninstalled.DataModified);
            uninstalled.SaveData();
            Assert.Equal(4, ReportModel.Deserialize(config).LogFileCheckers.Length);

            // A config file that can't be read leaves only Cancel, and it closes the dialog.
            File.WriteAllText(config, "not xml");
            // Armed before Open, because the error prompt appears while the form is being opened.
            Answer(Press("OK"));
            using (CplApplForm form = Open(config))
            {
                // Editing stays disabled when the config can't be read.
                Assert.False(Find<Button>(form, "btnAdd").Enabled);
                Click(form, "btnCancel");
                Assert.False(form.Visible);
            }
        }

        [Fact]
        public void ButtonsBesideOkAndCancelKeepTheModalDialogOpen()
        {
            string config = NewConfigFile();
            var results = new System.Collections.Generic.List<DialogResult>();
            using (CplApplForm form = new CplApplForm(config))
            {
                // The steps run from Shown, inside the modal loop of ShowDialog. After each button
                // the form's DialogResult is checked, because any value other than None would
                // close a modal form.
                form.Shown += delegate {
                    // Export first asks for a target file, and this answers its Save dialog.
                    Answer(ChooseFile(Path.Combine(Path.GetDirectoryName(config), "exported.xml"), "Save"));
                    Click(form, "btnExport");
                    results.Add(form.DialogResult);
                    Answer(Press("Cancel"));
                    Click(form, "btnImport");
                    results.Add(form.DialogResult);
                    Select(form, ServiceNode(form).Nodes[0]);
                    Answer(Press("Cancel"));
                    Click(form, "btnRemove");
                    results.Add(form.DialogResult);
                    Click(form, "btnAdd");
                    results.Add(form.DialogResult);
                    // The added checker makes Close ask before discarding, and Yes lets it close.
                    Answer(Press("Yes"));
                    form.Close();
                };
                form.ShowDialog();
            }
            // All four buttons, Export, Import, Remove and Add, left DialogResult at None.
            Assert.Equal(Enumerable.Repeat(DialogResult.None, 4), results);
        }

        [Fact]
        public void ExportsToAChosenFileAndImportsOneThatApplySavesToTheConfigFile()
        {
            string config = NewConfigFile();
            string exported = Path.Combine(Path.GetDirectoryName(config), "exported.xml");
            ReportModel other = new ReportModel();
            LogFileChecker checker = new LogFileChecker();
            checker.Name = "imported";
            other.AddChecker(checker);
            string imported = Path.Combine(Path.GetDirectoryName(config), "imported.xml");
            other.Serialize(imported);
            using (CplApplForm form = Open(config))
            {
                Answer(ChooseFile(exported, "Save"));
                Click(form, "btnExport");
                // Export writes the model as shown in the tree, with "web" and "db" in order.
                Assert.Equal(new[] { "web", "db" }, ReportModel.Deserialize(exported).LogFileCheckers.Select(c => c.Name).ToArray());

                Answer(ChooseFile(imported, "Open"));
                Click(form, "btnImport");
                // Import replaces the whole tree with the imported checkers.
                Assert.Equal(new[] { "imported" }, ServiceNode(form).Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                Click(form, "btnApply");
                Assert.Equal(new[] { "imported" }, ReportModel.Deserialize(config).LogFileCheckers.Select(c => c.Name).ToArray());
                // Applying writes to the opened config file and leaves the imported file
                // unchanged.
                Assert.Equal(new[] { "imported" }, ReportModel.Deserialize(imported).LogFileCheckers.Select(c => c.Name).ToArray());
            }
        }
    }
}
