/*
 * Shows one Windows service's status and lets the user start, stop, pause or continue it and pick
 * a startup mode. The model may be null, in which case every control is disabled and the update
 * methods do nothing. The chosen startup mode reaches the model only through updateComponentData,
 * and it is saved elsewhere. The service buttons act on the ServiceController directly and block
 * for up to statusTimeout_ while waiting for the target status. updateComponentStatus reads the
 * status again and enables only the buttons valid for that status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.ServiceProcess;
using System.Windows.Forms;

using drabevan.EventRedirector.Model;


namespace drabevan.EventRedirector.Applet.Control
{
    public class ServiceControl : UserControl, EditControl
    {
        private System.ComponentModel.IContainer components;
        private StatusLabel lblStatus;
        private StartupComboBox cmbStartUp;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnPause;
        private System.Windows.Forms.Button btnContinue;

        private ServiceModel model_;

        private delegate void ServerModeChangeDelegate();

        /// <summary>
        /// 30 seconds. If WaitForStatus does not see the target status within this time, it throws
        /// and the label is not refreshed.
        /// </summary>
        private TimeSpan statusTimeout_ = new TimeSpan(0, 0, 30);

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
            this.lblStatus = new StatusLabel();
            this.cmbStartUp = new StartupComboBox();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnPause = new System.Windows.Forms.Button();
            this.btnContinue = new System.Windows.Forms.Button();
            System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
            System.Windows.Forms.GroupBox groupBox1 = new System.Windows.Forms.GroupBox();
            System.Windows.Forms.Label label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            label1.Location = new System.Drawing.Point(13, 0);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(84, 19);
            label1.TabIndex = 0;
            label1.Text = "サービスの状態：";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label2
            // 
            label2.Location = new System.Drawing.Point(3, 102);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(94, 20);
            label2.TabIndex = 1;
            label2.Text = "スタートアップ：";
            label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // groupBox1
            // 
            groupBox1.BackColor = System.Drawing.SystemColors.Control;
            groupBox1.Location = new System.Drawing.Point(3, 85);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(317, 7);
            groupBox1.TabIndex = 10;
            groupBox1.TabStop = false;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(101, 135);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(163, 24);
            label3.TabIndex = 15;
            label3.Text = "※ スタートアップ設定は再起動後\r\n    有効になります。";
            // 
            // lblStatus
            // 
            this.lblStatus.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblStatus.Location = new System.Drawing.Point(103, 0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(210, 19);
            this.lblStatus.TabIndex = 2;
            this.lblStatus.Text = "不明";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cmbStartUp
            // 
            this.cmbStartUp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbStartUp.FormattingEnabled = true;
            this.cmbStartUp.Location = new System.Drawing.Point(103, 103);
            this.cmbStartUp.Name = "cmbStartUp";
            this.cmbStartUp.Size = new System.Drawing.Size(121, 20);
            this.cmbStartUp.TabIndex = 3;
            this.cmbStartUp.SelectedIndexChanged += new System.EventHandler(this.itemDataChanged);
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(103, 31);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(102, 21);
            this.btnStart.TabIndex = 11;
            this.btnStart.Text = "開始(&S)";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnStop
            // 
            this.btnStop.Location = new System.Drawing.Point(211, 31);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(102, 21);
            this.btnStop.TabIndex = 12;
            this.btnStop.Text = "停止(&T)";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnPause
            // 
            this.btnPause.Location = new System.Drawing.Point(103, 58);
            this.btnPause.Name = "btnPause";
            this.btnPause.Size = new System.Drawing.Size(102, 21);
            this.btnPause.TabIndex = 13;
            this.btnPause.Text = "一時停止(&P)";
            this.btnPause.UseVisualStyleBackColor = true;
            this.btnPause.Click += new System.EventHandler(this.btnPause_Click);
            // 
            // btnContinue
            // 
            this.btnContinue.Location = new System.Drawing.Point(211, 58);
            this.btnContinue.Name = "btnContinue";
            this.btnContinue.Size = new System.Drawing.Size(102, 21);
            this.btnContinue.TabIndex = 14;
            this.btnContinue.Text = "再開(&R)";
            this.btnContinue.UseVisualStyleBackColor = true;
            this.btnContinue.Click += new System.EventHandler(this.btnContinue_Click);
            // 
            // ServiceControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(label3);
            this.Controls.Add(this.btnContinue);
            this.Controls.Add(this.btnPause);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(groupBox1);
            this.Controls.Add(this.cmbStartUp);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(label2);
            this.Controls.Add(label1);
            this.Name = "ServiceControl";
            this.Size = new System.Drawing.Size(320, 290);
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        public ServiceControl(ServiceModel model)
        {
            model_ = model;
            // model_ is assigned first because setComponentData, called next, reads it.
            InitializeComponent();

            setComponentData();
            if (model_ != null)
            {
                // Cleared after loading, so a change event raised while the combo box is being
                // filled does not leave a freshly opened control marked modified.
                model_.Modified = false;
            }
        }

        private void setComponentData()
        {
            if (model_ == null)
            {
                lblStatus.Enabled = false;
                cmbStartUp.Enabled = false;
                btnContinue.Enabled = false;
                btnPause.Enabled = false;
                btnStart.Enabled = false;
                btnStop.Enabled = false;

                // Returning early keeps the disabled state. updateComponentData and
                // updateComponentStatus also do nothing when the model is null.
                return;
            }
            // コンポーネントの状態変更
            lblStatus.Status = model_.Service.Status;
            cmbStartUp.itemValue = model_.StartMode;
        }

        public void updateComponentData()
        {
            if (model_ != null)
            {
                // モデルを更新
                model_.StartMode = cmbStartUp.itemValue;
            }
        }

        public void updateComponentStatus()
        {
            if (model_ != null)
            {
                ServiceControllerStatus status = model_.Service.Status;
                // サーバの状態をラベル出力
                lblStatus.Status = status;

                // Start is enabled only when Stopped and Stop only when Running. While the service
                // is in any pending state, both are disabled.
                btnStart.Enabled = (status == ServiceControllerStatus.Stopped);
                btnStop.Enabled = (status == ServiceControllerStatus.Running);
                // For a service that does not accept pause and continue, both of those buttons
                // stay disabled whatever its status.
                if (model_.Service.CanPauseAndContinue)
                {
                    btnPause.Enabled = (status == ServiceControllerStatus.Running);
                    btnContinue.Enabled = (status == ServiceControllerStatus.Paused);
                }
                else
                {
                    btnPause.Enabled = false;
                    btnContinue.Enabled = false;
                }
            }
        }

        private void itemDataChanged(object sender, EventArgs e)
        {
            model_.Modified = true;
        }


        /// <summary>
        /// サーバの状態を変更するメソッドの抽象化
        /// </summary>
        /// <param name="changeMethod"></param>
        /// <param name="status"></param>
        private void changeServiceStatus(ServerModeChangeDelegate changeMethod, ServiceControllerStatus status)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                // Runs the bound ServiceController method, then blocks the UI thread until the
                // service reaches status or the timeout passes. The finally block restores the
                // cursor even if either step throws.
                changeMethod();
                model_.Service.WaitForStatus(status, statusTimeout_);
                // This refreshes only the status label, so an unsaved start mode stays. Button
                // states change only through updateComponentStatus.
                lblStatus.Status = model_.Service.Status;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // Each button passes a method of the same ServiceController along with the status that
            // method should lead to; Continue waits for Running, not Paused.
            changeServiceStatus(model_.Service.Start, ServiceControllerStatus.Running);
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            changeServiceStatus(model_.Service.Stop, ServiceControllerStatus.Stopped);
        }

        private void btnPause_Click(object sender, EventArgs e)
        {
            changeServiceStatus(model_.Service.Pause, ServiceControllerStatus.Paused);
        }

        private void btnContinue_Click(object sender, EventArgs e)
        {
            changeServiceStatus(model_.Service.Continue, ServiceControllerStatus.Running);
        }
    }

    /// <summary>
    /// A write-only Status property turns a ServiceControllerStatus into display text. The map has
    /// an entry for each of the seven status values.
    /// </summary>
    internal class StatusLabel : Label
    {
        private StatusMap statusMap_ = new StatusMap();

        public ServiceControllerStatus Status
        {
            set
            {
                Text = statusMap_[value];
            }
        }

        private class StatusMap : Dictionary<ServiceControllerStatus, String>
        {
            public StatusMap()
            {
                Add(ServiceControllerStatus.ContinuePending, "継続起動中");
                Add(ServiceControllerStatus.Paused, "一時停止");
                Add(ServiceControllerStatus.PausePending, "一時停止中");
                Add(ServiceControllerStatus.Running, "開始");
                Add(ServiceControllerStatus.StartPending, "開始中");
                Add(ServiceControllerStatus.Stopped, "停止");
                Add(ServiceControllerStatus.StopPending, "停止中");
            }
        }
    }
}
