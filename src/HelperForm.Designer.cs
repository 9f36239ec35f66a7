namespace ElneTor
{
    partial class HelperForm
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HelperForm));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.PauseAll = new System.Windows.Forms.ToolStripButton();
            this.ResumeAll = new System.Windows.Forms.ToolStripButton();
            this.DeleteAll = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.flowLayoutPanel4 = new System.Windows.Forms.FlowLayoutPanel();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.显示窗口SToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.设置ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.未完成任务ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.已完成任务ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.上传任务ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.下载任务ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.退出EToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.暂停所选ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.继续所选ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.删除所选ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.全选ToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip3 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.删除所选任务ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.全选ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.contextMenuStrip2.SuspendLayout();
            this.contextMenuStrip3.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1,
            this.PauseAll,
            this.ResumeAll,
            this.DeleteAll,
            this.toolStripLabel1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(584, 25);
            this.toolStrip1.TabIndex = 0;
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Text = "设置";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // PauseAll
            // 
            this.PauseAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.PauseAll.Name = "PauseAll";
            this.PauseAll.Text = "全部暂停";
            this.PauseAll.Click += new System.EventHandler(this.PauseAll_Click);
            // 
            // ResumeAll
            // 
            this.ResumeAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.ResumeAll.Name = "ResumeAll";
            this.ResumeAll.Text = "全部开始";
            this.ResumeAll.Click += new System.EventHandler(this.ResumeAll_Click);
            // 
            // DeleteAll
            // 
            this.DeleteAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.DeleteAll.Name = "DeleteAll";
            this.DeleteAll.Text = "全部删除";
            this.DeleteAll.Click += new System.EventHandler(this.DeleteAll_Click);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel1.IsLink = true;
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Text = "清空记录";
            this.toolStripLabel1.Visible = false;
            this.toolStripLabel1.Click += new System.EventHandler(this.toolStripLabel1_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 25);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.tabControl1);
            this.splitContainer1.Panel2Collapsed = true;
            this.splitContainer1.Size = new System.Drawing.Size(584, 416);
            this.splitContainer1.TabIndex = 1;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(584, 416);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.flowLayoutPanel1);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Text = "正在上传";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoScroll = true;
            this.flowLayoutPanel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.WrapContents = false;
            this.flowLayoutPanel1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnTaskFlowPanelClicked);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.flowLayoutPanel2);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Text = "正在下载";
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.AutoScroll = true;
            this.flowLayoutPanel2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel2.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.WrapContents = false;
            this.flowLayoutPanel2.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnTaskFlowPanelClicked);
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.flowLayoutPanel3);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Text = "上传记录";
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.AutoScroll = true;
            this.flowLayoutPanel3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.flowLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel3.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.flowLayoutPanel3.WrapContents = false;
            this.flowLayoutPanel3.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnTaskFlowPanelClicked);
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.flowLayoutPanel4);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Text = "下载记录";
            // 
            // flowLayoutPanel4
            // 
            this.flowLayoutPanel4.AutoScroll = true;
            this.flowLayoutPanel4.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.flowLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel4.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel4.Name = "flowLayoutPanel4";
            this.flowLayoutPanel4.WrapContents = false;
            this.flowLayoutPanel4.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnTaskFlowPanelClicked);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "文件传输助手";
            this.notifyIcon1.Visible = false;
            this.notifyIcon1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_Click_1);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.显示窗口SToolStripMenuItem,
            this.设置ToolStripMenuItem,
            this.未完成任务ToolStripMenuItem,
            this.已完成任务ToolStripMenuItem,
            this.上传任务ToolStripMenuItem,
            this.下载任务ToolStripMenuItem,
            this.退出EToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.MouseLeave += new System.EventHandler(this.contextMenuStrip1_MouseLeave);
            // 
            // 显示窗口SToolStripMenuItem
            // 
            this.显示窗口SToolStripMenuItem.Name = "显示窗口SToolStripMenuItem";
            this.显示窗口SToolStripMenuItem.Text = "显示窗口(&S)";
            this.显示窗口SToolStripMenuItem.Click += new System.EventHandler(this.显示窗口SToolStripMenuItem_Click);
            // 
            // 设置ToolStripMenuItem
            // 
            this.设置ToolStripMenuItem.Name = "设置ToolStripMenuItem";
            this.设置ToolStripMenuItem.Text = "设置";
            this.设置ToolStripMenuItem.Click += new System.EventHandler(this.设置ToolStripMenuItem_Click);
            // 
            // 未完成任务ToolStripMenuItem
            // 
            this.未完成任务ToolStripMenuItem.Name = "未完成任务ToolStripMenuItem";
            this.未完成任务ToolStripMenuItem.Text = "未完成任务";
            this.未完成任务ToolStripMenuItem.Click += new System.EventHandler(this.未完成任务ToolStripMenuItem_Click);
            // 
            // 已完成任务ToolStripMenuItem
            // 
            this.已完成任务ToolStripMenuItem.Name = "已完成任务ToolStripMenuItem";
            this.已完成任务ToolStripMenuItem.Text = "已完成任务";
            this.已完成任务ToolStripMenuItem.Click += new System.EventHandler(this.已完成任务ToolStripMenuItem_Click);
            // 
            // 上传任务ToolStripMenuItem
            // 
            this.上传任务ToolStripMenuItem.Name = "上传任务ToolStripMenuItem";
            this.上传任务ToolStripMenuItem.Text = "上传任务";
            this.上传任务ToolStripMenuItem.Click += new System.EventHandler(this.上传任务ToolStripMenuItem_Click);
            // 
            // 下载任务ToolStripMenuItem
            // 
            this.下载任务ToolStripMenuItem.Name = "下载任务ToolStripMenuItem";
            this.下载任务ToolStripMenuItem.Text = "下载任务";
            this.下载任务ToolStripMenuItem.Click += new System.EventHandler(this.下载任务ToolStripMenuItem_Click);
            // 
            // 退出EToolStripMenuItem
            // 
            this.退出EToolStripMenuItem.Name = "退出EToolStripMenuItem";
            this.退出EToolStripMenuItem.Text = "退出";
            this.退出EToolStripMenuItem.Click += new System.EventHandler(this.退出EToolStripMenuItem_Click);
            // 
            // contextMenuStrip2
            // 
            this.contextMenuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.暂停所选ToolStripMenuItem,
            this.继续所选ToolStripMenuItem,
            this.删除所选ToolStripMenuItem,
            this.全选ToolStripMenuItem1});
            this.contextMenuStrip2.Name = "contextMenuStrip2";
            // 
            // 暂停所选ToolStripMenuItem
            // 
            this.暂停所选ToolStripMenuItem.Name = "暂停所选ToolStripMenuItem";
            this.暂停所选ToolStripMenuItem.Text = "暂停任务";
            this.暂停所选ToolStripMenuItem.Click += new System.EventHandler(this.暂停所选ToolStripMenuItem_Click);
            // 
            // 继续所选ToolStripMenuItem
            // 
            this.继续所选ToolStripMenuItem.Name = "继续所选ToolStripMenuItem";
            this.继续所选ToolStripMenuItem.Text = "继续任务";
            this.继续所选ToolStripMenuItem.Click += new System.EventHandler(this.继续所选ToolStripMenuItem_Click);
            // 
            // 删除所选ToolStripMenuItem
            // 
            this.删除所选ToolStripMenuItem.Name = "删除所选ToolStripMenuItem";
            this.删除所选ToolStripMenuItem.Text = "删除任务";
            this.删除所选ToolStripMenuItem.Click += new System.EventHandler(this.删除所选ToolStripMenuItem_Click);
            // 
            // 全选ToolStripMenuItem1
            // 
            this.全选ToolStripMenuItem1.Name = "全选ToolStripMenuItem1";
            this.全选ToolStripMenuItem1.Text = "全选";
            this.全选ToolStripMenuItem1.Click += new System.EventHandler(this.全选ToolStripMenuItem1_Click);
            // 
            // contextMenuStrip3
            // 
            this.contextMenuStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.删除所选任务ToolStripMenuItem,
            this.全选ToolStripMenuItem});
            this.contextMenuStrip3.Name = "contextMenuStrip3";
            // 
            // 删除所选任务ToolStripMenuItem
            // 
            this.删除所选任务ToolStripMenuItem.Name = "删除所选任务ToolStripMenuItem";
            this.删除所选任务ToolStripMenuItem.Text = "删除记录";
            this.删除所选任务ToolStripMenuItem.Click += new System.EventHandler(this.删除所选任务ToolStripMenuItem_Click);
            // 
            // 全选ToolStripMenuItem
            // 
            this.全选ToolStripMenuItem.Name = "全选ToolStripMenuItem";
            this.全选ToolStripMenuItem.Text = "全选";
            this.全选ToolStripMenuItem.Click += new System.EventHandler(this.全选ToolStripMenuItem_Click);
            // 
            // HelperForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 441);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "HelperForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "文件传输助手";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HelperForm_FormClosing);
            this.Load += new System.EventHandler(this.HelperForm_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.tabPage4.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.contextMenuStrip2.ResumeLayout(false);
            this.contextMenuStrip3.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripButton PauseAll;
        private System.Windows.Forms.ToolStripButton ResumeAll;
        private System.Windows.Forms.ToolStripButton DeleteAll;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel4;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem 显示窗口SToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 设置ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 未完成任务ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 已完成任务ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 上传任务ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 下载任务ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 退出EToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip2;
        private System.Windows.Forms.ToolStripMenuItem 暂停所选ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 继续所选ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 删除所选ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 全选ToolStripMenuItem1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip3;
        private System.Windows.Forms.ToolStripMenuItem 删除所选任务ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 全选ToolStripMenuItem;
    }
}
