/*
 * Edit panel for one EventLogRedirector, reached through its tree node. Construction lists the
 * machine's event logs in the combo box, tags each radio button with an EventLogEntryType and
 * copies the model into the controls. Only after that does it attach the change handler, so
 * loading does not mark the model modified. Edits only set the Modified flag, and
 * updateComponentData must be called to write the control values into the model. The name box also
 * keeps the node's caption in step with the typed name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using drabevan.EventRedirector.Model;
using drabevan.EventRedirector.Applet.Node;

namespace drabevan.EventRedirector.Applet.Control {
    public class EventLogRedirectorControl : UserControl, EditControl {
        private EventLogRedirectorNode node_;
        /// <summary>
        /// setupComponent must run before setComponentData, because loading looks up combo items
        /// and reads the radio button tags that setupComponent sets.
        /// </summary>
        public EventLogRedirectorControl(EventLogRedirectorNode node) {
            this.node_ = node;
            InitializeComponent();
            setupComponent();
            setComponentData();
            setDataChangeHandler(itemDataChanged);
        }

        #region コンポーネント生成，初期化処理
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void setupComponent() {
            cmbEventLogName.BeginUpdate();
            cmbEventLogName.Items.Clear();
            // The items are EventLog objects shown by LogDisplayName. Because Sorted is set in
            // InitializeComponent, their order follows that display text.
            cmbEventLogName.Items.AddRange(System.Diagnostics.EventLog.GetEventLogs());
            cmbEventLogName.DisplayMember = "LogDisplayName";
            cmbEventLogName.EndUpdate();
            // The tag is the only link between a button and its entry type, and it is used both
            // when loading and when saving.
            radioLogError.Tag = EventLogEntryType.Error;
            radioLogWarning.Tag = EventLogEntryType.Warning;
            radioLogInfo.Tag = EventLogEntryType.Information;
            radioLogAuditSuccess.Tag = EventLogEntryType.SuccessAudit;
            radioLogAuditFailure.Tag = EventLogEntryType.FailureAudit;

            eventTypeButtons = new List<RadioButton>();
            eventTypeButtons.Add(radioLogError);
            eventTypeButtons.Add(radioLogWarning);
            eventTypeButtons.Add(radioLogInfo);
            eventTypeButtons.Add(radioLogAuditSuccess);
            eventTypeButtons.Add(radioLogAuditFailure);
        }

        private List<RadioButton> eventTypeButtons;
        #endregion

        #region データ <--> GUIコンポーネント間のデータ転送
        private void setComponentData() {
            this.txtName.Text = this.Model.Name;
            this.txtLinePattern.Text = this.Model.LinePattern;
            this.chkRegExp.Checked = this.Model.RegExpFlag;

            // Matching is on display text. A log named in the model but absent on this machine
            // gives index -1, so the selection is cleared and the raw name is shown as text, where
            // updateComponentData reads it back.
            int idx = this.cmbEventLogName.FindStringExact(this.Model.LogDisplayName);
            if(idx >= 0) {
                this.cmbEventLogName.SelectedIndex = idx;
            } else {
                this.cmbEventLogName.SelectedIndex = -1;
                this.cmbEventLogName.Text = this.Model.LogDisplayName;
            }
            // If no button's tag equals the model's EventType, this loop checks no button.
            foreach(RadioButton rb in eventTypeButtons) {
                if((EventLogEntryType)rb.Tag == this.Model.EventType) {
                    rb.Checked = true;
                    break;
                }
            }
        }


        public void updateComponentData() {
            this.Model.Name = this.txtName.Text;
            this.Model.LinePattern = this.txtLinePattern.Text;
            this.Model.RegExpFlag = this.chkRegExp.Checked;
            // A list pick stores the EventLog's Log name, not its display name, while free text
            // typed into the combo is stored as typed.
            System.Diagnostics.EventLog el = this.cmbEventLogName.SelectedItem as System.Diagnostics.EventLog;
            if(el != null) {
                this.Model.EventLogName = el.Log;
            } else {
                this.Model.EventLogName = this.cmbEventLogName.Text;
            }
            // With no button checked, EventType keeps its previous value.
            foreach(RadioButton rb in eventTypeButtons) {
                if(rb.Checked) {
                    this.Model.EventType = (EventLogEntryType)rb.Tag;
                    break;
                }
            }
        }

        /// <summary>
        /// The combo box needs both events: SelectedIndexChanged covers list picks and TextChanged
        /// covers typed text.
        /// </summary>
        private void setDataChangeHandler(EventHandler handler) {
            this.txtName.TextChanged += handler;
            this.txtLinePattern.TextChanged += handler;
            this.radioLogAuditFailure.CheckedChanged += handler;
            this.radioLogAuditSuccess.CheckedChanged += handler;
            this.radioLogError.CheckedChanged += handler;
            this.radioLogWarning.CheckedChanged += handler;
            this.radioLogInfo.CheckedChanged += handler;
            this.cmbEventLogName.SelectedIndexChanged += handler;
            this.cmbEventLogName.TextChanged += handler;
            this.chkRegExp.CheckedChanged += handler;
        }
        #endregion

        public void updateComponentStatus() {
        }

        #region Componentの初期化処理
        private void InitializeComponent() {
            this.radioLogAuditFailure = new System.Windows.Forms.RadioButton();
            this.radioLogAuditSuccess = new System.Windows.Forms.RadioButton();
            this.radioLogError = new System.Windows.Forms.RadioButton();
            this.radioLogWarning = new System.Windows.Forms.RadioButton();
            this.radioLogInfo = new System.Windows.Forms.RadioButton();
            this.cmbEventLogName = new System.Windows.Forms.ComboBox();
            this.txtName = new System.Windows.Forms.TextBox();
            this.txtLinePattern = new System.Windows.Forms.TextBox();
            this.chkRegExp = new System.Windows.Forms.CheckBox();
            System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
            System.Windows.Forms.GroupBox groupBox1 = new System.Windows.Forms.GroupBox();
            System.Windows.Forms.Label label4 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label3 = new System.Windows.Forms.Label();
            groupBox1.SuspendLayout();
            this.SuspendLayout();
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
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(3, 48);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(160, 12);
            label2.TabIndex = 3;
            label2.Text = "抽出するログ文字列パターン(&P)：";
            label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(this.radioLogAuditFailure);
            groupBox1.Controls.Add(this.radioLogAuditSuccess);
            groupBox1.Controls.Add(this.radioLogError);
            groupBox1.Controls.Add(this.radioLogWarning);
            groupBox1.Controls.Add(this.radioLogInfo);
            groupBox1.Controls.Add(this.cmbEventLogName);
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(label3);
            groupBox1.Location = new System.Drawing.Point(3, 119);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(303, 137);
            groupBox1.TabIndex = 6;
            groupBox1.TabStop = false;
            groupBox1.Text = "イベントログ記録";
            // 
            // radioLogAuditFailure
            // 
            this.radioLogAuditFailure.AutoSize = true;
            this.radioLogAuditFailure.Location = new System.Drawing.Point(181, 82);
            this.radioLogAuditFailure.Name = "radioLogAuditFailure";
            this.radioLogAuditFailure.Size = new System.Drawing.Size(96, 16);
            this.radioLogAuditFailure.TabIndex = 14;
            this.radioLogAuditFailure.TabStop = true;
            this.radioLogAuditFailure.Text = "失敗の監査(&F)";
            this.radioLogAuditFailure.UseVisualStyleBackColor = true;
            // 
            // radioLogAuditSuccess
            // 
            this.radioLogAuditSuccess.AutoSize = true;
            this.radioLogAuditSuccess.Location = new System.Drawing.Point(181, 60);
            this.radioLogAuditSuccess.Name = "radioLogAuditSuccess";
            this.radioLogAuditSuccess.Size = new System.Drawing.Size(96, 16);
            this.radioLogAuditSuccess.TabIndex = 13;
            this.radioLogAuditSuccess.TabStop = true;
            this.radioLogAuditSuccess.Text = "成功の監査(&S)";
            this.radioLogAuditSuccess.UseVisualStyleBackColor = true;
            // 
            // radioLogError
            // 
            this.radioLogError.AutoSize = true;
            this.radioLogError.Location = new System.Drawing.Point(104, 104);
            this.radioLogError.Name = "radioLogError";
            this.radioLogError.Size = new System.Drawing.Size(65, 16);
            this.radioLogError.TabIndex = 12;
            this.radioLogError.TabStop = true;
            this.radioLogError.Text = "エラー(&E)";
            this.radioLogError.UseVisualStyleBackColor = true;
            // 
            // radioLogWarning
            // 
            this.radioLogWarning.AutoSize = true;
            this.radioLogWarning.Location = new System.Drawing.Point(104, 82);
            this.radioLogWarning.Name = "radioLogWarning";
            this.radioLogWarning.Size = new System.Drawing.Size(64, 16);
            this.radioLogWarning.TabIndex = 11;
            this.radioLogWarning.TabStop = true;
            this.radioLogWarning.Text = "警告(&W)";
            this.radioLogWarning.UseVisualStyleBackColor = true;
            // 
            // radioLogInfo
            // 
            this.radioLogInfo.AutoSize = true;
            this.radioLogInfo.Location = new System.Drawing.Point(104, 60);
            this.radioLogInfo.Name = "radioLogInfo";
            this.radioLogInfo.Size = new System.Drawing.Size(58, 16);
            this.radioLogInfo.TabIndex = 10;
            this.radioLogInfo.TabStop = true;
            this.radioLogInfo.Text = "情報(&I)";
            this.radioLogInfo.UseVisualStyleBackColor = true;
            // 
            // cmbEventLogName
            // 
            this.cmbEventLogName.FormattingEnabled = true;
            this.cmbEventLogName.Location = new System.Drawing.Point(104, 25);
            this.cmbEventLogName.Name = "cmbEventLogName";
            this.cmbEventLogName.Size = new System.Drawing.Size(173, 20);
            this.cmbEventLogName.Sorted = true;
            this.cmbEventLogName.TabIndex = 8;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(30, 62);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(68, 12);
            label4.TabIndex = 9;
            label4.Text = "ログ種別(&T)：";
            label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(6, 28);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(91, 12);
            label3.TabIndex = 7;
            label3.Text = "イベントログ名(&L)：";
            label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(0, 18);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(280, 19);
            this.txtName.TabIndex = 2;
            this.txtName.TextChanged += new System.EventHandler(this.onNameChanged);
            // 
            // txtLinePattern
            // 
            this.txtLinePattern.Location = new System.Drawing.Point(0, 63);
            this.txtLinePattern.Name = "txtLinePattern";
            this.txtLinePattern.Size = new System.Drawing.Size(280, 19);
            this.txtLinePattern.TabIndex = 4;
            // 
            // chkRegExp
            // 
            this.chkRegExp.AutoSize = true;
            this.chkRegExp.Location = new System.Drawing.Point(22, 88);
            this.chkRegExp.Name = "chkRegExp";
            this.chkRegExp.Size = new System.Drawing.Size(140, 16);
            this.chkRegExp.TabIndex = 5;
            this.chkRegExp.Text = "正規表現を使用する(&R)";
            this.chkRegExp.UseVisualStyleBackColor = true;
            // 
            // EventLogRedirectorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(groupBox1);
            this.Controls.Add(this.chkRegExp);
            this.Controls.Add(this.txtLinePattern);
            this.Controls.Add(label2);
            this.Controls.Add(this.txtName);
            this.Controls.Add(label1);
            this.Name = "EventLogRedirectorControl";
            this.Size = new System.Drawing.Size(320, 290);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        #region プロパティ
        /// <summary>
        /// Read through the node on every access rather than cached.
        /// </summary>
        public EventLogRedirector Model {
            get { return node_.Model; }
        }
        #endregion

        private void itemDataChanged(object sender, EventArgs e) {
            this.node_.Model.Modified = true;
        }

        /// <summary>
        /// Attached in InitializeComponent, before the data load, so the caption is also set when
        /// setComponentData fills the name box.
        /// </summary>
        private void onNameChanged(object sender, EventArgs e) {
            this.node_.Text = this.txtName.Text;
        }

        #region Componentの定義
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.TextBox txtLinePattern;
        private System.Windows.Forms.CheckBox chkRegExp;
        private System.Windows.Forms.RadioButton radioLogAuditFailure;
        private System.Windows.Forms.RadioButton radioLogAuditSuccess;
        private System.Windows.Forms.RadioButton radioLogError;
        private System.Windows.Forms.RadioButton radioLogWarning;
        private System.Windows.Forms.RadioButton radioLogInfo;
        private System.Windows.Forms.ComboBox cmbEventLogName;
        #endregion

    }
}
