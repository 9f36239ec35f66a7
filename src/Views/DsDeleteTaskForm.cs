/*
 * Confirmation dialog for deleting a task. The caller sets the title, the text and the checkbox
 * visibility before showing it, then reads DeleteTask and DeleteFile after it closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ElneTor.Views
{
    /// <summary>
    /// 删除任务的确认对话框,可选同时删除文件
    /// </summary>
    public class DsDeleteTaskForm : Form
    {
        public string DeleteTaskTitle = string.Empty;
        public string DeleteTaskText = string.Empty;
        //显示"同时删除文件"选项(清空下载记录时不另设,默认显示)
        public bool ShowDeleteFile = true;
        //用户确认删除
        public bool DeleteTask = false;
        //用户选择同时删除文件
        public bool DeleteFile = false;

        private Label lblText;
        private CheckBox cbDeleteFile;
        private Button btnOk;
        private Button btnCancel;

        public DsDeleteTaskForm()
        {
            this.InitializeComponent();
        }

        private void DsDeleteTaskForm_Load(object sender, EventArgs e)
        {
            // The fields are read on Load, so they must be set before the dialog is shown, and an
            // empty title falls back to a default.
            this.Text = string.IsNullOrEmpty(this.DeleteTaskTitle) ? "提示" : this.DeleteTaskTitle;
            this.lblText.Text = this.DeleteTaskText;
            this.cbDeleteFile.Visible = this.ShowDeleteFile;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            this.DeleteTask = true;
            // A hidden checkbox never sets DeleteFile, even if it was left checked.
            this.DeleteFile = this.ShowDeleteFile && this.cbDeleteFile.Checked;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Cancel, the Escape key and the close box all leave DeleteTask false.
            this.Close();
        }

        private void InitializeComponent()
        {
            this.lblText = new Label();
            this.cbDeleteFile = new CheckBox();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblText
            // 
            this.lblText.Location = new Point(16, 16);
            this.lblText.Name = "lblText";
            this.lblText.Size = new Size(290, 40);
            this.lblText.TabIndex = 0;
            // 
            // cbDeleteFile
            // 
            this.cbDeleteFile.AutoSize = true;
            this.cbDeleteFile.Location = new Point(18, 62);
            this.cbDeleteFile.Name = "cbDeleteFile";
            this.cbDeleteFile.TabIndex = 1;
            this.cbDeleteFile.Text = "同时删除文件";
            // 
            // btnOk
            // 
            this.btnOk.Location = new Point(146, 92);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "确定";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(231, 92);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "取消";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // DsDeleteTaskForm
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(322, 128);
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.cbDeleteFile);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DsDeleteTaskForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Load += new EventHandler(this.DsDeleteTaskForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
