/*
 * Lets the user edit transfer settings: how many downloads and uploads may run at once, the folder
 * where downloads are saved, and whether closing the main panel exits or hides the program. The
 * form is built with a HelperConfig and a database path, and on load it copies the config's values
 * into the controls. Saving writes all four values as rows of T_HelperConfig in one SQLite
 * transaction. It then sets the public result fields and Configed and closes the form, so the
 * caller reads the outcome after the dialog ends. Cancel closes the form without touching the
 * database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ElneTor.Entities;
using System.Data.SQLite;
using System.IO;
using ElneTor.Utils;

namespace ElneTor.Views
{
    public class UDConfigForm : Form
    {
        //上下载帮助器的配置信息
        public HelperConfig Config = null;
        //数据库文件的路径
        public string DbPath = string.Empty;
        //用户已经对配置做出修改
        public bool Configed = false;
        //下载数和上传数
        public string MaxUpload = string.Empty;
        public string MaxDownload = string.Empty;
        //下载文件的保存路径
        public string DownSavePath = string.Empty;

        public bool NeverConfirm = false;
        /// <summary>
        /// True when rdbExit was checked at save time; it is assigned only after a successful
        /// commit.
        /// </summary>
        public bool ExitOrMinisize = false;

        private IContainer components = null;
        private GroupBox groupBox1;
        private Button btnModifyConfig;
        private Button button1;
        private GroupBox groupBox2;
        private Button btnChooseDirectory;
        private TextBox tbDownloadSavePath;
        private Label label2;
        private Label label1;
        private GroupBox groupBox4;
        private RadioButton rdbMinisize;
        private RadioButton rdbExit;
        private ComboBox cbbMaxUpload;
        private ComboBox cbbMaxDownload;

        public UDConfigForm()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// 以配置信息和数据源初始化UI界面
        /// </summary>
        /// <param name="config"></param>
        /// <param name="dbPath"></param>
        public UDConfigForm(HelperConfig config, string dbPath)
        {
            this.InitializeComponent();
            this.Config = config;
            this.DbPath = dbPath;
        }

        private void UDConfigForm_Load(object sender, EventArgs e)
        {
            if(this.Config != null)
            {
                // Finds the combo item whose text equals the configured count, ignoring case. For
                // example, a count of 2 selects item "2" at index 1. If no item matches, such as
                // 5, index stays -1 and the selection is left unchanged.
                int index = -1;
                int count = this.cbbMaxDownload.Items.Count;
                for (int i = 0; i < count; i++)
                {
                    if(String.Compare(this.cbbMaxDownload.Items[i].ToString(), this.Config.MaxDownloadConcurrency.ToString(), true) == 0)
                    {
                        index = i;
                        break;
                    }
                }
                if(index != -1)
                {
                    this.cbbMaxDownload.SelectedIndex = index;
                }

                index = -1;
                count = this.cbbMaxUpload.Items.Count;
                for (int i = 0; i < count; i++)
                {
                    if (String.Compare(this.cbbMaxUpload.Items[i].ToString(), this.Config.MaxUploadConcurrency.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        index = i;
                        break;
                    }
                }
                if (index != -1)
                {
                    this.cbbMaxUpload.SelectedIndex = index;
                }
                this.tbDownloadSavePath.Text = this.Config.DownloadFileSavePath;
                // The two radio buttons get opposite values, so exactly one of them is checked.
                this.rdbExit.Checked = this.Config.ExitOrMinisize;
                this.rdbMinisize.Checked = !this.Config.ExitOrMinisize;
            }
        }

        private void btnModifyConfig_Click(object sender, EventArgs e)
        {
            //打开数据库
            if(String.IsNullOrEmpty(this.DbPath) || File.Exists(this.DbPath) == false)
            {
                MessageBox.Show("记录任务上传下载信息的数据库文件不存在!");
                return;
            }
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            SQLiteTransaction tran = null;
            // Each update reuses this statement with new @value and @name parameters. Each update
            // must change exactly one row, or the thrown exception rolls back the whole
            // transaction.
            string update_config_sql = "update T_HelperConfig set l_ConfigValue=@value where l_ConfigName=@name";

            try
            {
                // These are assigned before the path checks, so they hold the combo texts even
                // when a later check returns early.
                this.MaxDownload = this.cbbMaxDownload.Text;
                this.MaxUpload = this.cbbMaxUpload.Text;
                if (String.IsNullOrEmpty(this.tbDownloadSavePath.Text))
                {
                    MessageBox.Show("您还没有输入下载文件保存路径");
                    return;
                }
                if (Directory.Exists(this.tbDownloadSavePath.Text) == false)
                {
                    MessageBox.Show("您输入的下载文件保存路径不存在");
                    return;
                }
                this.DownSavePath = this.tbDownloadSavePath.Text;

                conn = new SQLiteConnection(String.Format("Data Source={0}", this.DbPath));
                conn.Open();
                cmd = conn.CreateCommand();
                // The four updates run in one transaction, so either all of them are saved or none
                // are.
                tran = conn.BeginTransaction();
                cmd.Transaction = tran;
                cmd.CommandText = update_config_sql;
                //更新最大下载任务数
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@value", this.cbbMaxDownload.Text);
                cmd.Parameters.AddWithValue("@name", "MaxDownloadConcurrency");
                if(cmd.ExecuteNonQuery() != 1)
                {
                    throw new Exception("序列化任务信息异常: " + update_config_sql + " (MaxDownloadConcurrency)");
                }
                //更新最大上传任务数
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@value", this.cbbMaxUpload.Text);
                cmd.Parameters.AddWithValue("@name", "MaxUploadConcurrency");
                if (cmd.ExecuteNonQuery() != 1)
                {
                    throw new Exception("序列化任务信息异常: " + update_config_sql + " (MaxUploadConcurrency)");
                }
                //更新文件下载保存路径
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@value", this.tbDownloadSavePath.Text);
                cmd.Parameters.AddWithValue("@name", "DownloadFileSavePath");
                if (cmd.ExecuteNonQuery() != 1)
                {
                    throw new Exception("序列化任务信息异常: " + update_config_sql + " (DownloadFileSavePath)");
                }
                //更新关闭主面板是退出程序还是隐藏到托盘
                cmd.Parameters.Clear();
                // The flag is stored as the text "true" or "false".
                cmd.Parameters.AddWithValue("@value", this.rdbExit.Checked ? "true" : "false");
                cmd.Parameters.AddWithValue("@name", "ExitOrMinisize");
                if (cmd.ExecuteNonQuery() != 1)
                {
                    throw new Exception("序列化任务信息异常: " + update_config_sql + " (ExitOrMinisize)");
                }
                tran.Commit();
                // These are set only after the commit, so they reflect saved state only.
                this.ExitOrMinisize = this.rdbExit.Checked;
                this.Configed = true;
            }
            catch(Exception err)
            {
                // On any failure the message is logged and shown, and the transaction is rolled
                // back if it was begun. Configed stays false, so the form stays open.
                InfoLog.write("btnModifyConfig_Click发生异常: " + err.Message, true);
                MessageBox.Show("保存设置失败: " + err.Message);
                if (tran != null)
                {
                    tran.Rollback();
                }
            }
            finally
            {
                if (tran != null)
                {
                    tran.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if(conn != null)
                {
                    conn.Close();
                    conn = null;
                }
                // Closing happens here, after cleanup, and only when the save committed.
                if (this.Configed)
                {
                    this.Close();
                }
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnChooseDirectory_Click_1(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            // The picker starts in the configured folder only if that folder still exists.
            if (this.Config != null && Directory.Exists(this.Config.DownloadFileSavePath))
            {
                dlg.SelectedPath = this.Config.DownloadFileSavePath;
            }
            if (DialogResult.OK == dlg.ShowDialog())
            {
                // The text box is disabled in the designer, so this picker is the only way to
                // change the path.
                this.tbDownloadSavePath.Text = dlg.SelectedPath;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both count lists are DropDownList combos offering only "1" to "3", so their Text is
        /// always one of those items or empty when nothing is selected.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UDConfigForm));
            this.groupBox1 = new GroupBox();
            this.cbbMaxUpload = new ComboBox();
            this.cbbMaxDownload = new ComboBox();
            this.groupBox4 = new GroupBox();
            this.rdbMinisize = new RadioButton();
            this.rdbExit = new RadioButton();
            this.label2 = new Label();
            this.label1 = new Label();
            this.groupBox2 = new GroupBox();
            this.btnChooseDirectory = new Button();
            this.tbDownloadSavePath = new TextBox();
            this.button1 = new Button();
            this.btnModifyConfig = new Button();
            this.groupBox1.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cbbMaxUpload);
            this.groupBox1.Controls.Add(this.cbbMaxDownload);
            this.groupBox1.Controls.Add(this.groupBox4);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.groupBox2);
            this.groupBox1.Controls.Add(this.button1);
            this.groupBox1.Controls.Add(this.btnModifyConfig);
            this.groupBox1.Location = new Point(2, 2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(324, 200);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // cbbMaxUpload
            // 
            this.cbbMaxUpload.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbbMaxUpload.FormattingEnabled = true;
            this.cbbMaxUpload.Items.AddRange(new object[] {
            "1",
            "2",
            "3"});
            this.cbbMaxUpload.Location = new Point(268, 81);
            this.cbbMaxUpload.Name = "cbbMaxUpload";
            this.cbbMaxUpload.Size = new Size(40, 20);
            this.cbbMaxUpload.TabIndex = 19;
            // 
            // cbbMaxDownload
            // 
            this.cbbMaxDownload.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbbMaxDownload.FormattingEnabled = true;
            this.cbbMaxDownload.Items.AddRange(new object[] {
            "1",
            "2",
            "3"});
            this.cbbMaxDownload.Location = new Point(112, 81);
            this.cbbMaxDownload.Name = "cbbMaxDownload";
            this.cbbMaxDownload.Size = new Size(40, 20);
            this.cbbMaxDownload.TabIndex = 18;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.rdbMinisize);
            this.groupBox4.Controls.Add(this.rdbExit);
            this.groupBox4.Location = new Point(6, 113);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new Size(312, 50);
            this.groupBox4.TabIndex = 17;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "关闭主面板时";
            // 
            // rdbMinisize
            // 
            this.rdbMinisize.AutoSize = true;
            this.rdbMinisize.Location = new Point(10, 24);
            this.rdbMinisize.Name = "rdbMinisize";
            this.rdbMinisize.Size = new Size(215, 16);
            this.rdbMinisize.TabIndex = 6;
            this.rdbMinisize.TabStop = true;
            this.rdbMinisize.Text = "隐藏到任务栏通知区域，不退出程序";
            this.rdbMinisize.UseVisualStyleBackColor = true;
            // 
            // rdbExit
            // 
            this.rdbExit.AutoSize = true;
            this.rdbExit.Location = new Point(231, 24);
            this.rdbExit.Name = "rdbExit";
            this.rdbExit.Size = new Size(71, 16);
            this.rdbExit.TabIndex = 7;
            this.rdbExit.TabStop = true;
            this.rdbExit.Text = "退出程序";
            this.rdbExit.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(169, 84);
            this.label2.Name = "label2";
            this.label2.Size = new Size(101, 12);
            this.label2.TabIndex = 14;
            this.label2.Text = "同时最多上传数：";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 83);
            this.label1.Name = "label1";
            this.label1.Size = new Size(101, 12);
            this.label1.TabIndex = 12;
            this.label1.Text = "同时最多下载数：";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnChooseDirectory);
            this.groupBox2.Controls.Add(this.tbDownloadSavePath);
            this.groupBox2.Location = new Point(6, 20);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(312, 53);
            this.groupBox2.TabIndex = 11;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "下载文件的默认保存路径";
            // 
            // btnChooseDirectory
            // 
            this.btnChooseDirectory.Image = ElneTor.Properties.Resources.dir_normal;
            this.btnChooseDirectory.Location = new Point(277, 18);
            this.btnChooseDirectory.Name = "btnChooseDirectory";
            this.btnChooseDirectory.Size = new Size(26, 23);
            this.btnChooseDirectory.TabIndex = 10;
            this.btnChooseDirectory.UseVisualStyleBackColor = true;
            this.btnChooseDirectory.Click += new EventHandler(this.btnChooseDirectory_Click_1);
            // 
            // tbDownloadSavePath
            // 
            this.tbDownloadSavePath.Enabled = false;
            this.tbDownloadSavePath.Location = new Point(8, 20);
            this.tbDownloadSavePath.Name = "tbDownloadSavePath";
            this.tbDownloadSavePath.Size = new Size(265, 21);
            this.tbDownloadSavePath.TabIndex = 9;
            // 
            // button1
            // 
            this.button1.Location = new Point(234, 168);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 10;
            this.button1.Text = "取消";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // btnModifyConfig
            // 
            this.btnModifyConfig.Location = new Point(141, 168);
            this.btnModifyConfig.Name = "btnModifyConfig";
            this.btnModifyConfig.Size = new Size(75, 23);
            this.btnModifyConfig.TabIndex = 9;
            this.btnModifyConfig.Text = "修改配置";
            this.btnModifyConfig.UseVisualStyleBackColor = true;
            this.btnModifyConfig.Click += new EventHandler(this.btnModifyConfig_Click);
            // 
            // UDConfigForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(331, 209);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UDConfigForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "文件传输助手配置";
            this.Load += new EventHandler(this.UDConfigForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
