/*
 * Shows a settings dialog: a tree of a service root, its log file checker nodes and their
 * redirector nodes, beside a panel holding the edit control built by the selected node. The
 * constructor loads the service and report models from the config file into a ServiceNode and
 * fills the tree. A load failure is shown in a message box rather than thrown. An Application.Idle
 * handler refreshes the button states and the current edit control whenever the UI goes idle.
 * Before a node change, Apply, OK or Export, updateDataModel copies the edit control's values into
 * the model so edits are kept.
 */
using System;
using System.ServiceProcess;
using System.Windows.Forms;
using drabevan.EventRedirector.Model;
using drabevan.EventRedirector.Applet.Node;
using drabevan.EventRedirector.Applet.Control;

namespace drabevan.EventRedirector.Applet
{
    public class CplApplForm : Form
    {
        /// <summary>
        /// Designer container that owns the ImageList and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Subscribes onIdle once; the null check stops a second call from adding a duplicate
        /// subscription.
        /// </summary>
        private void setIdleHandler()
        {
            if (idleHandler == null)
            {
                idleHandler = new EventHandler(onIdle);
                Application.Idle += idleHandler;
            }
        }

        /// <summary>
        /// Unsubscribes onIdle. Application.Idle is a static event, so without this the form would
        /// keep getting idle callbacks after disposal.
        /// </summary>
        private void resetIdleHandler()
        {
            if (idleHandler != null)
            {
                Application.Idle -= idleHandler;
                idleHandler = null;
            }
        }

        /// <summary>
        /// The panel holds at most one control because setEditControl clears it first. Returns null
        /// when the panel is empty or its control is not an EditControl.
        /// </summary>
        private EditControl getEditControl()
        {
            if (panelEdit.Controls.Count == 0) return null;
            return panelEdit.Controls[0] as EditControl;
        }

        /// <summary>
        /// Runs on the UI thread each time the message queue empties, keeping the form's buttons
        /// and the hosted edit control's own state current.
        /// </summary>
        private void onIdle(object sender, EventArgs args)
        {
            updateComponentStatus();
            EditControl ctrl = getEditControl();
            if (ctrl != null)
            {
                ctrl.updateComponentStatus();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            // Unhooks the idle handler so no further refresh touches the disposed controls.
            resetIdleHandler();
        }

        /// <summary>
        /// Only Remove and Apply are refreshed while a service model exists; the other buttons keep
        /// their state until the service is gone, then all are disabled, as they are when the
        /// config file could not be read.
        /// </summary>
        public void updateComponentStatus()
        {
            // serviceNode_ is still null when loading failed in the constructor before it was
            // assigned.
            if (serviceNode_ != null && serviceNode_.Service != null)
            {
                LogFileCheckerNode checkerNode
                    = treeOption.SelectedNode as LogFileCheckerNode;
                // Remove applies to checker nodes only; selecting the service root or a redirector
                // node disables it.
                btnRemove.Enabled = (checkerNode != null);

                btnApply.Enabled = serviceNode_.DataModified;
            }
            else
            {
                btnAdd.Enabled = false;
                btnRemove.Enabled = false;
                btnOk.Enabled = false;
                btnApply.Enabled = false;
                btnExport.Enabled = false;
                btnImport.Enabled = false;
            }
        }

        /// <summary>
        /// Disposes each hosted control before detaching it; used when the selected node is not an
        /// OptionNode.
        /// </summary>
        private void clearEditControl()
        {
            foreach (System.Windows.Forms.Control ctrl in panelEdit.Controls)
            {
                ctrl.Dispose();
            }
            panelEdit.Controls.Clear();
        }

        /// <summary>
        /// Puts the control built by the newly selected node in the panel in place of the old one.
        /// </summary>
        private void setEditControl(System.Windows.Forms.Control newCtrl)
        {
            this.panelEdit.Controls.Clear();
            this.panelEdit.Controls.Add(newCtrl);
        }

        /// <summary>
        /// The tree's ImageList comes from the form's resources, and image index 1 is the default
        /// for nodes that set no image.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources
                = new System.ComponentModel.ComponentResourceManager(typeof(CplApplForm));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnApply = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnImport = new System.Windows.Forms.Button();
            this.btnExport = new System.Windows.Forms.Button();
            this.panelEdit = new System.Windows.Forms.Panel();
            this.treeOption = new System.Windows.Forms.TreeView();
            this.treeNodeImages = new System.Windows.Forms.ImageList(this.components);
            this.exportDialog = new System.Windows.Forms.SaveFileDialog();
            this.importDialog = new System.Windows.Forms.OpenFileDialog();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(269, 344);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(93, 23);
            this.btnOk.TabIndex = 9;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(368, 344);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(93, 23);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnApply
            // 
            this.btnApply.Location = new System.Drawing.Point(467, 344);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(93, 23);
            this.btnApply.TabIndex = 11;
            this.btnApply.Text = "適用";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.SystemColors.Control;
            this.groupBox1.Location = new System.Drawing.Point(11, 326);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(550, 8);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            // 
            // btnImport
            // 
            this.btnImport.DialogResult = DialogResult.None;
            this.btnImport.Location = new System.Drawing.Point(10, 344);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(83, 23);
            this.btnImport.TabIndex = 7;
            this.btnImport.Text = "インポート...";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnExport
            // 
            this.btnExport.DialogResult = DialogResult.None;
            this.btnExport.Location = new System.Drawing.Point(99, 344);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(83, 23);
            this.btnExport.TabIndex = 8;
            this.btnExport.Text = "エクスポート...";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // panelEdit
            // 
            this.panelEdit.Location = new System.Drawing.Point(232, 12);
            this.panelEdit.Name = "panelEdit";
            this.panelEdit.Size = new System.Drawing.Size(330, 312);
            this.panelEdit.TabIndex = 5;
            // 
            // treeOption
            // 
            this.treeOption.HideSelection = false;
            this.treeOption.ImageIndex = 1;
            this.treeOption.ImageList = this.treeNodeImages;
            this.treeOption.Indent = 20;
            this.treeOption.ItemHeight = 20;
            this.treeOption.Location = new System.Drawing.Point(11, 12);
            this.treeOption.Name = "treeOption";
            this.treeOption.SelectedImageIndex = 1;
            this.treeOption.ShowLines = false;
            this.treeOption.ShowNodeToolTips = true;
            this.treeOption.Size = new System.Drawing.Size(215, 283);
            this.treeOption.TabIndex = 1;
            this.treeOption.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.onSelectNode);
            // 
            // treeNodeImages
            // 
            this.treeNodeImages.ImageStream
                = ((System.Windows.Forms.ImageListStreamer)
                        (resources.GetObject("treeNodeImages.ImageStream")));
            this.treeNodeImages.TransparentColor = System.Drawing.Color.Transparent;
            this.treeNodeImages.Images.SetKeyName(0, "services.ico");
            this.treeNodeImages.Images.SetKeyName(1, "Web_GlobalAppClass.ico");
            this.treeNodeImages.Images.SetKeyName(2, "CLSDFOLD.BMP");
            this.treeNodeImages.Images.SetKeyName(3, "OPENFOLD.BMP");
            this.treeNodeImages.Images.SetKeyName(4, "DOC.BMP");
            this.treeNodeImages.Images.SetKeyName(5, "MYCOMP.BMP");
            // 
            // exportDialog
            // 
            this.exportDialog.DefaultExt = "xml";
            this.exportDialog.FileName = "EventRedirector";
            this.exportDialog.Filter = "XMLファイル|*.xml|すべてのファイル|*.*";
            this.exportDialog.Title = "エクスポート";
            // 
            // importDialog
            // 
            this.importDialog.DefaultExt = "xml";
            this.importDialog.FileName = "EventRedirector";
            this.importDialog.Filter = "XMLファイル|*.xml|すべてのファイル|*.*";
            this.importDialog.Title = "インポート";
            // 
            // btnRemove
            // 
            this.btnRemove.DialogResult = DialogResult.None;
            this.btnRemove.Location = new System.Drawing.Point(99, 301);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(83, 23);
            this.btnRemove.TabIndex = 13;
            this.btnRemove.Text = "ログ削除";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnAdd.Location = new System.Drawing.Point(10, 301);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(83, 23);
            this.btnAdd.TabIndex = 12;
            this.btnAdd.Text = "ログ追加";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // CplApplForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(574, 375);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.treeOption);
            this.Controls.Add(this.panelEdit);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CplApplForm";
            this.Text = "EventRedirector";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.onFormClosing);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Passes null as the config file path.
        /// </summary>
        public CplApplForm() : this(null)
        {
        }

        public CplApplForm(string configFile)
        {
            try
            {
                InitializeComponent();
                // Hooked before the data load, so the idle refresh runs even when loading throws.
                setIdleHandler();
                initializeFormData(configFile);
            }
            catch (Exception re)
            {
                // Any failure here is shown instead of thrown, so the form can still be displayed.
                reportException(re);
            }
        }

        /// <summary>
        /// Turns read and parse failures into OperationErrorException, whose message names the file
        /// and is shown without a stack trace. Other exceptions pass through unchanged.
        /// </summary>
        private void initializeFormData(string configFile)
        {
            try
            {
                // Stored first because initializeDataModels reads it.
                this.configFile_ = configFile;
                initializeDataModels();
                initializeTreeNodes();
            }
            catch (System.IO.IOException ie)
            {
                throw new OperationErrorException(
                    "以下のファイルを読み込むことができません:"
                    + ie.Message + Environment.NewLine + configFile);
            }
            catch (System.InvalidOperationException ie)
            {
                throw new OperationErrorException(
                    "以下のファイルを読み込むことができません:"
                    + ie.Message + Environment.NewLine + configFile);
            }
        }

        private void initializeDataModels()
        {
            ServiceModel serviceModel = ServiceModel.GetModel("Event Redirector");
            ReportModel reportModel = ReportModel.Deserialize(this.configFile_);
            // Assigned last, so if deserialization throws during an import, the node loaded
            // earlier stays in place.
            this.serviceNode_ = new ServiceNode(serviceModel, reportModel);
        }

        private void initializeTreeNodes()
        {
            // The tree is rebuilt from scratch on every load, imports included.
            treeOption.Nodes.Clear();
            treeOption.Nodes.Add(serviceNode_);

            if (serviceNode_.Model == null)
            {
                return;
            }

            OptionNode checkerNode, redirectorNode;
            // Builds three levels: each checker under the root, and each of that checker's
            // redirectors under it.
            foreach (LogFileChecker checker in serviceNode_.Model.LogFileCheckers)
            {
                checkerNode = new LogFileCheckerNode(checker);
                serviceNode_.Nodes.Add(checkerNode);
                foreach (EventLogRedirector redirector in checker.Redirectors)
                {
                    redirectorNode = new EventLogRedirectorNode(redirector);
                    checkerNode.Nodes.Add(redirectorNode);
                }
            }
        }

        /// <summary>
        /// Copies values from the hosted edit control into its model. Does nothing when the panel
        /// is empty.
        /// </summary>
        private void updateDataModel()
        {
            EditControl ctrl = getEditControl();
            if (ctrl != null)
            {
                ctrl.updateComponentData();
            }
        }

        private void onSelectNode(object sender, TreeViewEventArgs arg)
        {
            try
            {
                // Must run before the panel is replaced, because it reads from the previous node's
                // control; otherwise that node's edits would be lost.
                updateDataModel();
                OptionNode newNode = arg.Node as OptionNode;
                if (newNode != null)
                {
                    setEditControl(newNode.getEditControl());
                }
                else
                {
                    clearEditControl();
                }
            }
            catch (Exception re)
            {
                reportException(re);
            }
        }

        private void reportException(Exception e)
        {
            // Operation errors carry user-facing text; any other exception is shown with its stack
            // trace appended.
            if (e is OperationErrorException)
            {
                reportError(e.Message);
            }
            else
            {
                reportError(e.Message + e.StackTrace);
            }
        }

        private void reportError(string message)
        {
            MessageBox.Show(message, Text
                , MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // The new checker goes into both the tree and the model so they stay in step.
            // Selecting it fires onSelectNode, which shows its edit control.
            LogFileCheckerNode newChecker = new LogFileCheckerNode();
            serviceNode_.Nodes.Add(newChecker);
            serviceNode_.Model.AddChecker(newChecker.Model);
            treeOption.SelectedNode = newChecker;
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            LogFileCheckerNode targetNode
                = treeOption.SelectedNode as LogFileCheckerNode;
            if (targetNode != null)
            {
                // The tree and the model are changed only after the user confirms.
                if (checkToDelete(targetNode))
                {
                    serviceNode_.Nodes.Remove(targetNode);
                    serviceNode_.Model.RemoveChecker(targetNode.Model);
                    treeOption.SelectedNode = null;
                }
            }
        }

        private bool checkToDelete(LogFileCheckerNode checker)
        {
            DialogResult r = MessageBox.Show(checker.Model.Name + ": "
                    + "削除してよろしいですか？",
                    "ログ監視定義削除確認",
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Question);
            // Cancel, or closing the box, returns false.
            return (r == DialogResult.OK);
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            try
            {
                // Same save sequence as OK, but the form stays open. Clearing DataModified lets
                // the idle refresh disable Apply.
                updateDataModel();
                serviceNode_.SaveData();
                serviceNode_.DataModified = false;
            }
            catch (Exception re)
            {
                reportException(re);
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                updateDataModel();
                serviceNode_.SaveData();
                // Cleared before Close so onFormClosing shows no discard prompt. If SaveData
                // throws, the catch reports it and the form stays open.
                serviceNode_.DataModified = false;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception re)
            {
                reportException(re);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                // Close raises FormClosing, which prompts before discarding modified data;
                // answering No keeps the form open.
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
            catch (Exception re)
            {
                reportException(re);
            }
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            try
            {
                if (exportDialog.ShowDialog() == DialogResult.OK)
                {
                    // The model is updated only after the user picks a file. This handler leaves
                    // DataModified as it is.
                    updateDataModel();
                    serviceNode_.Model.Serialize(exportDialog.FileName);
                }
            }
            catch (Exception re)
            {
                reportException(re);
            }
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            try
            {
                // Asks before discarding unsaved changes, since the reload below replaces the
                // whole tree and model.
                if (checkToDiscard())
                {
                    if (importDialog.ShowDialog() == DialogResult.OK)
                    {
                        // Read before the reload replaces serviceNode_, then put back, so the
                        // imported content keeps the earlier file's source path and is flagged as
                        // modified. configFile_, however, now holds the import path.
                        string sourceFile = serviceNode_.Model.SourceFilePath;
                        initializeFormData(importDialog.FileName);
                        if (serviceNode_.Model != null)
                        {
                            serviceNode_.Model.SourceFilePath = sourceFile;
                            serviceNode_.Model.Modified = true;
                        }
                    }
                }
            }
            catch (Exception re)
            {
                reportException(re);
            }
        }

        private bool checkToDiscard()
        {
            // Nothing loaded or nothing changed, so no prompt is needed.
            if (serviceNode_ == null || !serviceNode_.DataModified)
            {
                return true;
            }
            return (MessageBox.Show("更新内容を破棄してよろしいですか"
                , Text
                , MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                    == DialogResult.Yes);
        }

        private void onFormClosing(object sender, FormClosingEventArgs e)
        {
            // Declining the discard prompt cancels the close.
            e.Cancel = !checkToDiscard();
        }

        private EventHandler idleHandler;
        private Button btnOk;
        private Button btnCancel;
        private Button btnApply;
        private GroupBox groupBox1;
        private Button btnImport;
        private Button btnExport;
        private Panel panelEdit;
        private TreeView treeOption;
        private SaveFileDialog exportDialog;
        private OpenFileDialog importDialog;
        private ImageList treeNodeImages;
        private Button btnRemove;
        private Button btnAdd;

        /// <summary>
        /// Root of the tree and holder of the models; null until a load succeeds.
        /// </summary>
        private ServiceNode serviceNode_;
        /// <summary>
        /// The last path passed to initializeFormData, so after an import it is the import file.
        /// </summary>
        private string configFile_;
    }
}
