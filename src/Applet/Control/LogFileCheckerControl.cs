/*
 * Edits one log-file checker model taken from a tree node. The constructor builds the widgets,
 * copies the model's values into them, and only then hooks the change handlers. Because of that
 * order, later user edits set the model's Modified flag but the initial load does not.
 * updateComponentData writes the fields back to the model, and updateComponentStatus enables
 * controls from the current selection and checkbox. Adding, opening and deleting redirectors all
 * go through the node's child-node methods. Edits to the name are copied to the node's text on
 * each keystroke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using drabevan.EventRedirector.Model;
using drabevan.EventRedirector.Applet.Node;

namespace drabevan.EventRedirector.Applet.Control
{
    public class LogFileCheckerControl : UserControl, EditControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox txtDescription;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.TextBox txtDirectory;
        private System.Windows.Forms.FolderBrowserDialog folderBrowser;
        private System.Windows.Forms.TextBox txtLogFile;
        private System.Windows.Forms.ListBox lstRedirectors;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.CheckBox chkUseTimer;
        private System.Windows.Forms.Label lblInterval;
        private CustomNumericUpDown numInterval;

        // 選択ノード
        private LogFileCheckerNode node_;
        /// <summary>
        /// Read through node_ on every access, so it always reflects the node's current model;
        /// node_ must be set before anything touches this property.
        /// </summary>
        public LogFileChecker Model
        {
            get { return node_.Model; }
        }


        /// <summary>
        /// 変更可能なコンポーネントに対してEventHandlerデリゲート                    
        /// </summary>
        /// <param name="handler"></param>
        private void setDataChangeHandler(EventHandler handler)
        {
            txtName.TextChanged += handler;
            txtDescription.TextChanged += handler;
            txtDirectory.TextChanged += handler;
            txtLogFile.TextChanged += handler;
            chkUseTimer.CheckedChanged += handler;
            numInterval.ValueChanged += handler;
            // TextChanged is hooked as well as ValueChanged, so a number typed into the box counts
            // as a change even before the control commits it as a value.
            numInterval.TextChanged += handler;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.txtName = new System.Windows.Forms.TextBox();
            this.txtDirectory = new System.Windows.Forms.TextBox();
            this.folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            this.txtLogFile = new System.Windows.Forms.TextBox();
            this.lstRedirectors = new System.Windows.Forms.ListBox();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.chkUseTimer = new System.Windows.Forms.CheckBox();
            this.lblInterval = new System.Windows.Forms.Label();
            this.numInterval = new CustomNumericUpDown();
            System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
            System.Windows.Forms.GroupBox groupBox1 = new System.Windows.Forms.GroupBox();
            System.Windows.Forms.Label label3 = new System.Windows.Forms.Label();
            System.Windows.Forms.Button btnDirectory = new System.Windows.Forms.Button();
            System.Windows.Forms.Label label4 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label5 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numInterval)).BeginInit();
            this.SuspendLayout();
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(3, 32);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(50, 12);
            label2.TabIndex = 3;
            label2.Text = "説明(&E)：";
            label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(3, 3);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(51, 12);
            label1.TabIndex = 1;
            label1.Text = "名称(&N)：";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // groupBox1
            // 
            groupBox1.BackColor = System.Drawing.SystemColors.Control;
            groupBox1.Location = new System.Drawing.Point(0, 76);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(317, 7);
            groupBox1.TabIndex = 9;
            groupBox1.TabStop = false;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(3, 91);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(124, 12);
            label3.TabIndex = 5;
            label3.Text = "監視対象ディレクトリ(&D)：";
            label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnDirectory
            // 
            btnDirectory.Location = new System.Drawing.Point(263, 104);
            btnDirectory.Name = "btnDirectory";
            btnDirectory.Size = new System.Drawing.Size(53, 22);
            btnDirectory.TabIndex = 7;
            btnDirectory.Text = "選択...";
            btnDirectory.UseVisualStyleBackColor = true;
            btnDirectory.Click += new System.EventHandler(this.btnDirectory_Click);
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(3, 137);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(235, 12);
            label4.TabIndex = 8;
            label4.Text = "監視ログファイル名(&F)：  ※ワイルドカード指定可";
            label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(3, 207);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(147, 12);
            label5.TabIndex = 13;
            label5.Text = "イベントログへの記録定義(&L)：";
            label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(53, 25);
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.Size = new System.Drawing.Size(264, 45);
            this.txtDescription.TabIndex = 4;
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(53, 0);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(264, 19);
            this.txtName.TabIndex = 2;
            this.txtName.TextChanged += new System.EventHandler(this.onNameChanged);
            // 
            // txtDirectory
            // 
            this.txtDirectory.Location = new System.Drawing.Point(5, 106);
            this.txtDirectory.Name = "txtDirectory";
            this.txtDirectory.Size = new System.Drawing.Size(252, 19);
            this.txtDirectory.TabIndex = 6;
            // 
            // folderBrowser
            // 
            this.folderBrowser.Description = "監視対象ディレクトリの選択";
            // 
            // txtLogFile
            // 
            this.txtLogFile.Location = new System.Drawing.Point(5, 152);
            this.txtLogFile.Name = "txtLogFile";
            this.txtLogFile.Size = new System.Drawing.Size(111, 19);
            this.txtLogFile.TabIndex = 9;
            // 
            // lstRedirectors
            // 
            this.lstRedirectors.FormattingEnabled = true;
            this.lstRedirectors.ItemHeight = 12;
            this.lstRedirectors.Location = new System.Drawing.Point(5, 222);
            this.lstRedirectors.Name = "lstRedirectors";
            this.lstRedirectors.Size = new System.Drawing.Size(252, 64);
            this.lstRedirectors.TabIndex = 14;
            this.lstRedirectors.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lstRedirectors_MouseDoubleClick);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(263, 222);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(53, 22);
            this.btnAdd.TabIndex = 15;
            this.btnAdd.Text = "新規...";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(263, 250);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(53, 22);
            this.btnDelete.TabIndex = 16;
            this.btnDelete.Text = "削除";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // chkUseTimer
            // 
            this.chkUseTimer.AutoSize = true;
            this.chkUseTimer.Location = new System.Drawing.Point(53, 177);
            this.chkUseTimer.Name = "chkUseTimer";
            this.chkUseTimer.Size = new System.Drawing.Size(162, 16);
            this.chkUseTimer.TabIndex = 10;
            this.chkUseTimer.Text = "ファイルの定周期監視を行う：";
            this.chkUseTimer.UseVisualStyleBackColor = true;
            // 
            // lblInterval
            // 
            this.lblInterval.AutoSize = true;
            this.lblInterval.Location = new System.Drawing.Point(269, 181);
            this.lblInterval.Name = "lblInterval";
            this.lblInterval.Size = new System.Drawing.Size(29, 12);
            this.lblInterval.TabIndex = 12;
            this.lblInterval.Text = "秒毎";
            // 
            // numInterval
            // 
            this.numInterval.Location = new System.Drawing.Point(221, 176);
            this.numInterval.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.numInterval.Name = "numInterval";
            this.numInterval.Size = new System.Drawing.Size(42, 19);
            this.numInterval.TabIndex = 11;
            // 
            // LogFileCheckerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.numInterval);
            this.Controls.Add(this.lblInterval);
            this.Controls.Add(this.chkUseTimer);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.lstRedirectors);
            this.Controls.Add(label5);
            this.Controls.Add(this.txtLogFile);
            this.Controls.Add(label4);
            this.Controls.Add(btnDirectory);
            this.Controls.Add(this.txtDirectory);
            this.Controls.Add(label3);
            this.Controls.Add(groupBox1);
            this.Controls.Add(this.txtDescription);
            this.Controls.Add(this.txtName);
            this.Controls.Add(label2);
            this.Controls.Add(label1);
            this.Name = "LogFileCheckerControl";
            this.Size = new System.Drawing.Size(320, 290);
            ((System.ComponentModel.ISupportInitialize)(this.numInterval)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void setComponentData()
        {
            // 値バインド
            txtName.Text = Model.Name;
            txtDescription.Text = Model.Description;
            txtDirectory.Text = Model.DirectoryPath;
            txtLogFile.Text = Model.FilePattern;
            // A positive interval means periodic checking. Zero, which updateComponentData stores
            // when the box is unchecked, loads back as unchecked.
            chkUseTimer.Checked = Model.CheckInterval > 0;
            // numInterval accepts 0 to 999, so a model value outside that range is shown as the
            // nearest bound.
            numInterval.Value = Math.Max(numInterval.Minimum, Math.Min(numInterval.Maximum, Model.CheckInterval));

            // リダイレクト定義表示
            lstRedirectors.BeginUpdate();
            // The list is cleared and refilled with the model's redirector objects themselves.
            // DisplayMember "Name" shows their names, and lets the double-click and delete
            // handlers cast items straight back to EventLogRedirector.
            lstRedirectors.Items.Clear();
            foreach (EventLogRedirector redirector in Model.Redirectors)
            {
                lstRedirectors.Items.Add(redirector);
            }
            lstRedirectors.DisplayMember = "Name";
            lstRedirectors.EndUpdate();
        }

        public void updateComponentData()
        {
            Model.Name = txtName.Text;
            Model.Description = txtDescription.Text;
            Model.DirectoryPath = txtDirectory.Text;
            Model.FilePattern = txtLogFile.Text;
            // When the box is checked with a value of 0, 0 is stored, which loads back as
            // unchecked. When the box is unchecked, whatever number is in the box is discarded.
            if (chkUseTimer.Checked)
            {
                Model.CheckInterval = (int)numInterval.Value;
            }
            else
            {
                Model.CheckInterval = 0;
            }
        }

        public void updateComponentStatus()
        {
            // Delete is enabled only while a redirector is selected. The interval box and its
            // label follow the checkbox.
            btnDelete.Enabled = lstRedirectors.SelectedIndex >= 0;
            numInterval.Enabled = chkUseTimer.Checked;
            lblInterval.Enabled = chkUseTimer.Checked;
        }

        public LogFileCheckerControl(LogFileCheckerNode node)
        {
            InitializeComponent();
            // Assigned before setComponentData, because Model reads node_ and the name box's
            // TextChanged handler writes node_.Text while the fields are being filled.
            node_ = node;

            setComponentData();
            // Hooked after the initial fill so that loading values does not mark the model
            // modified.
            setDataChangeHandler(new EventHandler(itemDataChanged));
        }

        private void btnDirectory_Click(object sender, EventArgs e)
        {
            // フォルダダイアログ表示
            if (folderBrowser.ShowDialog() == DialogResult.OK)
            {
                txtDirectory.Text = folderBrowser.SelectedPath;
            }
        }

        private void lstRedirectors_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            int index = lstRedirectors.SelectedIndex;
            // 選択あり
            if (index >= 0)
            {
                // Passes the chosen redirector to the node so the node can select that
                // redirector's child node.
                node_.SelectChildNode((EventLogRedirector) lstRedirectors.Items[index]);
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // A fresh redirector node is added to this node, and its model is then selected by the
            // same path a double-click uses.
            EventLogRedirectorNode node = new EventLogRedirectorNode();
            // Nodeにイベントログ定義を加える
            node_.AddChildNode(node);
            // 追加されたReDirectorを選択
            node_.SelectChildNode(node.Model);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            int index = lstRedirectors.SelectedIndex;
            // リダイレクタを取得
            EventLogRedirector re
                = (EventLogRedirector)lstRedirectors.Items[index];

            // 削除確認
            if (checkToDelete(re))
            {
                // Removed from the node first, then the same object is removed from the list box
                // by reference.
                node_.RemoveChildNode(re);
                lstRedirectors.Items.Remove(re);
            }
        }

        private bool checkToDelete(EventLogRedirector redirector)
        {
            // Shows the redirector's name in an OK/Cancel prompt; only OK counts as consent.
            DialogResult result = MessageBox.Show(redirector.Name + ": 削除してよろしいですか？",
                "ログ定義削除確認", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            return result == DialogResult.OK;
        }

        private void itemDataChanged(object sender, EventArgs e)
        {
            // Only sets the flag; nothing is written out here.
            Model.Modified = true;
        }

        private void onNameChanged(object sender, EventArgs e)
        {
            // Keeps the tree label in step with the name box as the user types.
            node_.Text = txtName.Text;
        }
    }
}
