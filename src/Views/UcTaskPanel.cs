/*
 * Shows one task as a row of name, progress bar, size, speed and status, and can run that task's
 * SFTP upload on a background thread. Upload starts SftpUploadProc, which decrypts and
 * deserializes the connection details, uploads through SftpHelper while writing progress into the
 * shared TaskInfo.UDCount, and sets EventSftpUploadFinished at the end, whether the upload worked
 * or not. When timerShowUpdate is enabled, each one-second tick reads the same TaskInfo, derives
 * the speed and calls UpdateShow, and the timer turns itself off once the task is finished or
 * deleted. The upload thread only writes fields and never touches the controls, so the labels
 * change only on the UI thread.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ElneTor.Entities;
using ElneTor.Utils;

namespace ElneTor.Views
{
    /// <summary>
    /// 任务列表中的一行: 文件名、进度、速度和状态
    /// </summary>
    public class UcTaskPanel : UserControl
    {
        /// <summary>
        /// Shared with the upload thread, which writes UDCount and StatusId, and read by the timer
        /// and UpdateShow; StatusId is also what the upload's keep-going callback checks.
        /// </summary>
        public TaskInfo UcTaskInfo;
        //刷新显示的定时器
        public System.Windows.Forms.Timer timerShowUpdate;
        /// <summary>
        /// Set by the upload thread right after SftpHelper is created; until then, UpdateShow shows
        /// connMsg instead of the uploading text.
        /// </summary>
        public bool Connected = false;
        /// <summary>
        /// CountingSpeed, CountingTime and countingStart together form the speed baseline, which is
        /// taken on the first executing tick and cleared whenever the task leaves the executing
        /// status.
        /// </summary>
        public bool CountingSpeed = false;
        public bool Selected = false;
        public bool SftpUpload = false;
        public bool SftpUploadSuccess = false;
        public DateTime CountingTime = DateTime.Now;
        public string ErrMsg = string.Empty;
        /// <summary>
        /// Set in the finally block of SftpUploadProc, so a waiter is released whether the upload
        /// succeeded, failed or threw.
        /// </summary>
        public ManualResetEvent EventSftpUploadFinished = new ManualResetEvent(false);
        public Thread ThreadSftpUpload = null;
        public SftpHelper helper = null;

        /// <summary>
        /// The constructor binds deleUpdateConnMsg and DeleUpdateUcTaskPanel to this panel's own
        /// methods; the other two are only held here for a caller to set.
        /// </summary>
        public DeleUtils.UpdateConnMsgDelegate deleUpdateConnMsg;
        public DeleUtils.UpdateBagTotalInfo deleUpdateBagTotalInfo;
        public DeleUtils.DeleteTaskPanel deleDeleteTaskPanel;
        public DeleUtils.UpdateUcTaskPanel DeleUpdateUcTaskPanel;

        private string connMsg = string.Empty;
        private ulong countingStart = 0;
        private string speedText = string.Empty;
        private int panelIndex = 0;

        private Label lblName;
        private Label lblSize;
        private Label lblSpeed;
        private Label lblStatus;
        private ProgressBar progressBar;

        public UcTaskPanel(TaskInfo info)
        {
            this.UcTaskInfo = info;
            this.InitializeComponent();
            this.deleUpdateConnMsg = this.UpdateConnMsg;
            this.DeleUpdateUcTaskPanel = this.UpdateShow;
            // 子控件上的点击也当作点在面板上
            foreach (Control control in this.Controls)
            {
                // This runs after InitializeComponent because only then are the children in
                // Controls. The point is mapped from child to panel coordinates through the
                // screen, e.g. a click at (5,3) on lblSize, which sits at (8,40), arrives at the
                // panel as (13,43).
                control.MouseClick += (sender, e) =>
                {
                    Point p = this.PointToClient(((Control)sender).PointToScreen(e.Location));
                    this.OnMouseClick(new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta));
                };
            }
            // Fills the labels once, so the row is not blank before the first tick.
            this.UpdateShow();
        }

        /// <summary>
        /// 在所在页中的序号,决定底色
        /// </summary>
        public void SetPanelIndex(int index)
        {
            // Only UpdateShow reads this, so the colour changes at its next run.
            this.panelIndex = index;
        }

        /// <summary>
        /// 开启sftp上传线程,结束时设置EventSftpUploadFinished
        /// </summary>
        public void Upload()
        {
            this.ThreadSftpUpload = new Thread(this.SftpUploadProc);
            // A background thread does not keep the process alive once the foreground threads end.
            this.ThreadSftpUpload.IsBackground = true;
            this.ThreadSftpUpload.Start();
        }

        private void SftpUploadProc()
        {
            try
            {
                string errMsg = string.Empty;
                object obj = null;
                // The connection details travel encrypted inside the task; a non-zero result from
                // Deserialize ends the upload through the catch below.
                string infostr = AESEncode.Decrypt(this.UcTaskInfo.UserInfoCrypted, "YOUR-16-CHAR-KEY");
                if (SerializeUtils.Deserialize(infostr, typeof(UploadInfo), ref obj, ref errMsg) != 0)
                {
                    throw new Exception("序列化信息出错: " + errMsg);
                }
                UploadInfo info = obj as UploadInfo;
                // An empty port means 22, e.g. "" gives 22 and "2222" gives 2222; a port that is
                // not a number throws and lands in the catch.
                int port = string.IsNullOrEmpty(info.Upload_port) ? 22 : Convert.ToInt32(info.Upload_port);
                this.helper = new SftpHelper(info.Upload_ip, port, info.Upload_username, info.Upload_pass);
                this.UpdateConnMsg("已建立连接……");
                this.Connected = true;
                string remotePath = new Uri(this.UcTaskInfo.RemoteFile).AbsolutePath.TrimStart('/');
                ulong total = this.UcTaskInfo.UDTotal;
                // The first callback turns a percentage into bytes of UDTotal, e.g. 37 of
                // 2,000,000 gives 740,000, and 100 or more gives exactly the total. The second
                // callback returns false as soon as StatusId leaves the executing status.
                if (this.helper.Upload(this.UcTaskInfo.LocalFile, remotePath,
                    percent => this.UcTaskInfo.UDCount = percent >= 100 ? total : (ulong)(total * percent / 100),
                    () => this.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId))
                {
                    // On success, the count is forced to the full total, since the last percentage
                    // reported may have been below 100; the finished status then lets the timer
                    // stop.
                    this.UcTaskInfo.UDCount = total;
                    this.SftpUploadSuccess = true;
                    this.UcTaskInfo.StatusId = HelperConfig.FinishedStatusId;
                }
            }
            catch (Exception ex)
            {
                // UpdateShow shows ErrMsg beside the status until the task is finished; the
                // details go only to the log.
                this.ErrMsg = "局域上传异常,详查日志！";
                InfoLog.write("sftp上传异常: " + ex.Message, true);
            }
            finally
            {
                // Errors from Close are swallowed, so the event below is still set.
                try
                {
                    if (this.helper != null)
                    {
                        this.helper.Close();
                        this.helper = null;
                    }
                }
                catch
                {
                }
                this.EventSftpUploadFinished.Set();
            }
        }

        private void UpdateConnMsg(string msg)
        {
            this.connMsg = msg;
        }

        private void timerShowUpdate_Tick(object sender, EventArgs e)
        {
            // The speed is an average since the baseline, not per tick, e.g. 3,000,000 bytes above
            // countingStart after 2 s gives FormatSize(1,500,000) = 1.43M/s.
            if (this.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId)
            {
                if (!this.CountingSpeed)
                {
                    this.CountingSpeed = true;
                    this.CountingTime = DateTime.Now;
                    this.countingStart = this.UcTaskInfo.UDCount;
                }
                double seconds = (DateTime.Now - this.CountingTime).TotalSeconds;
                // The >= check avoids an unsigned wrap if UDCount falls below the baseline, and
                // seconds > 0 keeps the division defined.
                if (seconds > 0 && this.UcTaskInfo.UDCount >= this.countingStart)
                {
                    this.speedText = FormatSize((ulong)((this.UcTaskInfo.UDCount - this.countingStart) / seconds)) + "/s";
                }
            }
            else
            {
                this.CountingSpeed = false;
                this.speedText = string.Empty;
                // Finished and deleted are final states, so the timer is turned off; paused and
                // waiting rows keep ticking, so a later change of status is still picked up.
                if (this.UcTaskInfo.StatusId == HelperConfig.FinishedStatusId || this.UcTaskInfo.StatusId == HelperConfig.TaskDeletedStatusId)
                {
                    this.timerShowUpdate.Enabled = false;
                }
            }
            this.UpdateShow();
        }

        /// <summary>
        /// 刷新名称、进度、速度、状态和选中的底色
        /// </summary>
        private void UpdateShow()
        {
            TaskInfo info = this.UcTaskInfo;
            this.lblName.Text = info.TaskFileName;
            if (!info.UploadOrDownload && !string.IsNullOrEmpty(info.TaskUniqueId))
            {
                //资源包任务按包计数
                this.lblSize.Text = info.UDCount + "/" + info.UDTotal;
            }
            else
            {
                // A total of zero means the size is unknown, so only the amount done is shown.
                this.lblSize.Text = info.UDTotal == 0 ? FormatSize(info.UDCount)
                    : FormatSize(info.UDCount) + "/" + FormatSize(info.UDTotal);
            }
            // Integer percent, capped at 100 and 0 when the total is zero, e.g. 750 of 1000 gives
            // 75.
            this.progressBar.Value = info.UDTotal == 0 ? 0 : (int)Math.Min(100, info.UDCount * 100 / info.UDTotal);
            this.lblSpeed.Text = this.speedText;
            string status;
            if (info.StatusId == HelperConfig.ExecutingStatusId)
            {
                // While executing, connMsg replaces the uploading or downloading text only if it
                // is non-empty and Connected is still false.
                status = this.Connected || string.IsNullOrEmpty(this.connMsg) ? (info.UploadOrDownload ? "正在上传" : "正在下载") : this.connMsg;
            }
            else if (info.StatusId == HelperConfig.FinishedStatusId)
            {
                status = "已完成";
            }
            else if (info.StatusId == HelperConfig.PausedStatusId || info.StatusId == HelperConfig.PausingStatusId)
            {
                status = "已暂停";
            }
            else if (info.StatusId == HelperConfig.TaskDeletedStatusId)
            {
                status = "已删除";
            }
            else
            {
                status = "等待中";
            }
            // An error stays visible in every status except finished.
            bool showError = !string.IsNullOrEmpty(this.ErrMsg) && info.StatusId != HelperConfig.FinishedStatusId;
            this.lblStatus.Text = showError ? status + " " + this.ErrMsg : status;
            // A selected row gets the highlight colour; otherwise even indexes are white and odd
            // ones light grey, giving alternating rows.
            this.BackColor = this.Selected ? Color.FromArgb(204, 228, 247) : (this.panelIndex % 2 == 0 ? Color.White : Color.FromArgb(245, 247, 250));
        }

        /// <summary>
        /// Uses the largest unit the value reaches, with two decimals for G and M and one for K,
        /// e.g. 512 gives 0.5K and 1,572,864 gives 1.50M.
        /// </summary>
        private static string FormatSize(ulong size)
        {
            if (size >= 1024 * 1024 * 1024)
            {
                return string.Format("{0:0.00}G", size / 1024.0 / 1024 / 1024);
            }
            if (size >= 1024 * 1024)
            {
                return string.Format("{0:0.00}M", size / 1024.0 / 1024);
            }
            return string.Format("{0:0.0}K", size / 1024.0);
        }

        private void InitializeComponent()
        {
            this.lblName = new Label();
            this.lblSize = new Label();
            this.lblSpeed = new Label();
            this.lblStatus = new Label();
            this.progressBar = new ProgressBar();
            this.timerShowUpdate = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.AutoEllipsis = true;
            this.lblName.Location = new Point(8, 6);
            this.lblName.Name = "lblName";
            this.lblName.Size = new Size(300, 16);
            // 
            // progressBar
            // 
            this.progressBar.Location = new Point(8, 26);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(300, 10);
            // 
            // lblSize
            // 
            this.lblSize.Location = new Point(8, 40);
            this.lblSize.Name = "lblSize";
            this.lblSize.Size = new Size(150, 16);
            // 
            // lblSpeed
            // 
            this.lblSpeed.Location = new Point(160, 40);
            this.lblSpeed.Name = "lblSpeed";
            this.lblSpeed.Size = new Size(148, 16);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoEllipsis = true;
            this.lblStatus.Location = new Point(320, 24);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(200, 16);
            // 
            // timerShowUpdate
            // 
            this.timerShowUpdate.Interval = 1000;
            this.timerShowUpdate.Tick += new EventHandler(this.timerShowUpdate_Tick);
            // 
            // UcTaskPanel
            // 
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lblSize);
            this.Controls.Add(this.lblSpeed);
            this.Controls.Add(this.lblStatus);
            this.Margin = new Padding(0, 0, 0, 2);
            this.Name = "UcTaskPanel";
            this.Size = new Size(540, 60);
            this.ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is not in Controls, so it has to be disposed here by hand.
                this.timerShowUpdate.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
