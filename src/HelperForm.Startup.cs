/*
 * Starts and hosts the transfer helper. Start opens the database, reads the configuration, binds a
 * loopback UDP port so that only one instance runs, builds a suspended thread pool and restores
 * saved tasks as panels, then launches a status-retry thread and a UDP listener. HelperForm_Load
 * starts the pool once the window exists, so queued upload, download and hand-off work runs only
 * from then on. Task panels live in four flow panels chosen by tab index: uploading, downloading,
 * upload records and download records. Closing either hides the window to the tray or stops the
 * background loops and saves each panel's task.
 */
namespace ElneTor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using Amib.Threading;
    using CloudWisdomStudySystem.Business;
    using ElneTor.Entities;
    using ElneTor.Utils;
    using ElneTor.Views;

    public partial class HelperForm : Form
    {
        #region 字段
        //数据库文件路径
        public string DbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ElneTor.db");
        /// <summary>
        /// Filled in place by ReadHelperConfig in Start. The UDP port, concurrency limits, save
        /// path and retry interval are all read from it afterwards, so it must be loaded before the
        /// bind and the pool creation.
        /// </summary>
        public HelperConfig Config = new HelperConfig();
        /// <summary>
        /// Serializes database updates; the status thread holds it around UpdateTaskStatus so that
        /// its writes do not overlap other work done under the same lock.
        /// </summary>
        private object lockDbOperation = new object();
        //下载任务是否是第一个任务
        private bool FirstTimeAddForm = true;
        //正在选择上传文件
        private bool SelectingUploadFile = false;
        //退出状态上报线程
        private bool ExitDealingWithStatus = false;
        /// <summary>
        /// Set false when closing hides the form to the tray, and true again when a download brings
        /// the window back.
        /// </summary>
        private bool WindowsStateShowing = true;
        /// <summary>
        /// When true, FormClosing performs a real exit even if the configuration asks to minimize
        /// to the tray.
        /// </summary>
        private bool ExitOnContextMenu = false;
        private EventWaitHandle EventRetryWaitFor = new AutoResetEvent(false);
        private EventWaitHandle EventWaitFor = new AutoResetEvent(false);
        /// <summary>
        /// Wakes DealWithStatusProc early; otherwise it sleeps for the retry interval, or
        /// indefinitely when nothing is pending.
        /// </summary>
        private EventWaitHandle EventDealingWithStatus = new AutoResetEvent(false);
        //待重新上报的状态
        private List<TaskStatusInfo> StatusInfos = new List<TaskStatusInfo>();
        /// <summary>
        /// Tasks restored from the database in Start, in the order ReadTaskInfos returned them.
        /// </summary>
        private List<TaskInfo> TaskInfos = new List<TaskInfo>();
        /// <summary>
        /// Live task panels: ProcAssignTaskToPanel adds to this list, ProcDeleteTaskPanel removes
        /// from it, and FormClosing saves each panel's task.
        /// </summary>
        private List<UcTaskPanel> TaskPanels = new List<UcTaskPanel>();
        /// <summary>
        /// Anchor for Shift range selection; only a plain left click moves it.
        /// </summary>
        private UcTaskPanel CurrentSelectedPanel = null;
        /// <summary>
        /// Arguments of the latest left click on a panel, stored whether or not Shift was held.
        /// </summary>
        private MouseEventArgs CurrentSelectedMouseEventArgs = null;

        /// <summary>
        /// Created with StartSuspended in Start and started in HelperForm_Load, so work queued
        /// before the form loads waits until then.
        /// </summary>
        private SmartThreadPool _smartThreadPool = null;
        /// <summary>
        /// Concurrency 1: tasks from the upload dialog are processed one at a time, in queue order.
        /// </summary>
        private IWorkItemsGroup _groupItemsDealNewTask = null;
        /// <summary>
        /// Runs at most Config.MaxUploadConcurrency upload panels at once, a limit read when Start
        /// builds the group.
        /// </summary>
        private IWorkItemsGroup _groupItemsDealUploadTask = null;
        /// <summary>
        /// Runs at most Config.MaxDownloadConcurrency download panels at once.
        /// </summary>
        private IWorkItemsGroup _groupItemsDealDownloadTask = null;
        /// <summary>
        /// Single slot, so bag downloads run one at a time.
        /// </summary>
        private IWorkItemsGroup _groupItemsDealDownloadBagTask = null;
        /// <summary>
        /// Wrapped once in the constructor and reused for every queued item.
        /// </summary>
        private WorkItemCallback _cbDealNewTask = null;
        private WorkItemCallback _cbDealUploadTask = null;
        private WorkItemCallback _cbDealDownloadTask = null;
        private WorkItemCallback _cbDealDownloadBagTask = null;

        //接收后续启动传来的任务
        private UdpClient udpReceiver = null;
        //启动参数中的任务
        private string[] startArgs = new string[0];
        #endregion

        #region 委托
        /// <summary>
        /// Each delegate field is bound to its matching Proc method in the constructor.
        /// </summary>
        private DeleUtils.SelectUploadFile selectUploadFile;
        private DeleUtils.ShowSelectUploadFile deleShowSelectUploadFile;
        private DeleUtils.ShowWindowWhenIsDownload deleShowWindowWhenIsDownload;
        private DeleUtils.RemoveFinishedTaskPanel DeleRemoveFinishedTaskPanel;
        private DeleUtils.AssignTaskToPanel AssignTaskToPanel;
        private DeleUtils.TooltipShowNewTask DeleTooltipShowNewTask;
        #endregion

        /// <summary>
        /// Binds the delegate fields and pool callbacks to their handlers; no database, socket or
        /// thread work happens until Start.
        /// </summary>
        public HelperForm()
        {
            InitializeComponent();
            this.selectUploadFile = this.ProcSelectUploadFile;
            this.deleShowSelectUploadFile = this.ProcShowSelectUploadFile;
            this.deleShowWindowWhenIsDownload = this.ProcShowWindowWhenIsDownload;
            this.DeleRemoveFinishedTaskPanel = this.ProcRemoveFinishedTaskPanel;
            this.AssignTaskToPanel = this.ProcAssignTaskToPanel;
            this.DeleTooltipShowNewTask = this.ProcTooltipShowNewTask;
            // Each callback receives the state passed to QueueWorkItem: a TaskInfo for new tasks,
            // a UcTaskPanel for upload and download items.
            this._cbDealNewTask = new WorkItemCallback(this.WorkerThreadDealNewTask);
            this._cbDealUploadTask = new WorkItemCallback(this.WorkerThreadDealUploadTask);
            this._cbDealDownloadTask = new WorkItemCallback(this.WorkerThreadDealDownloadTask);
            this._cbDealDownloadBagTask = new WorkItemCallback(this.WorkerThreadDealDownloadBagTask);
        }

        #region 启动
        /// <summary>
        /// 启动: 数据库、配置、线程池、已有任务、状态上报线程。已有助手在运行时把任务交给它并返回false
        /// </summary>
        public bool Start(string[] args)
        {
            string errMsg = string.Empty;
            // Null arguments become an empty array, so the Length checks in the UDP hand-off and
            // in HelperForm_Load need no null test.
            startArgs = args ?? new string[0];
            try
            {
                // Each failing step logs its error code and returns false before any thread or
                // pool exists.
                if (!OpenOrCreateDb(DbPath, ref errMsg))
                {
                    InfoLog.write(string.Format("{0}:使用默认数据库失败:{1}", ErrorCodeInfo.ErrorUseDefaultDbFailed, errMsg), true);
                    return false;
                }
                if (!ReadHelperConfig(DbPath, Config, ref errMsg))
                {
                    InfoLog.write(string.Format("{0}:配置信息读取失败:{1}", ErrorCodeInfo.ErrorReadConfigFailed, errMsg), true);
                    return false;
                }

                //已有助手在运行: 把任务交给它
                try
                {
                    //端口不允许共用,已被占用说明已有助手在运行
                    udpReceiver = new UdpClient();
                    // With address reuse disabled, a second Bind on the same loopback port throws
                    // SocketException, which is how an already running instance is detected.
                    udpReceiver.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                    udpReceiver.Client.Bind(new IPEndPoint(IPAddress.Loopback, Config.UdpPort));
                }
                catch (SocketException)
                {
                    udpReceiver.Close();
                    udpReceiver = null;
                    // Only the first argument is forwarded, as UTF-8, to the running instance,
                    // whose UdpReceiveProc decodes and queues it. With no arguments nothing is
                    // sent and this instance still returns false.
                    if (startArgs.Length > 0)
                    {
                        using (UdpClient sender = new UdpClient())
                        {
                            byte[] data = Encoding.UTF8.GetBytes(startArgs[0]);
                            sender.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, Config.UdpPort));
                        }
                    }
                    InfoLog.write("助手已在运行,任务已转交", true);
                    return false;
                }

                // With no save path configured, the drive with the most free space is chosen, an
                // ElneTorDownload folder is created there and the path is written back to the
                // database.
                if (string.IsNullOrEmpty(Config.DownloadFileSavePath))
                {
                    string drive = string.Empty;
                    long freeSpace = 0;
                    if (DiskUtils.GetMaxFreeSpaceDisk(ref drive, ref freeSpace) != 0 || string.IsNullOrEmpty(drive))
                    {
                        InfoLog.write(string.Format("{0}:获取硬盘信息错误", ErrorCodeInfo.ErrorGetHardDiskInfoFailed), true);
                        return false;
                    }
                    Config.DownloadFileSavePath = Path.Combine(drive, "ElneTorDownload");
                    Directory.CreateDirectory(Config.DownloadFileSavePath);
                    UpdateHelperConfig(DbPath, "DownloadFileSavePath", Config.DownloadFileSavePath, ref errMsg);
                }

                try
                {
                    // Example: 3 downloads and 2 uploads give 7 threads, one per upload or
                    // download slot plus one each for the two single-slot groups; hand-off items
                    // queued straight on the pool share these threads.
                    _smartThreadPool = new SmartThreadPool(new STPStartInfo()
                    {
                        StartSuspended = true,
                        MaxWorkerThreads = Config.MaxDownloadConcurrency + Config.MaxUploadConcurrency + 2,
                        MinWorkerThreads = 1
                    });
                    _groupItemsDealNewTask = _smartThreadPool.CreateWorkItemsGroup(1);
                    _groupItemsDealUploadTask = _smartThreadPool.CreateWorkItemsGroup(Config.MaxUploadConcurrency);
                    _groupItemsDealDownloadTask = _smartThreadPool.CreateWorkItemsGroup(Config.MaxDownloadConcurrency);
                    _groupItemsDealDownloadBagTask = _smartThreadPool.CreateWorkItemsGroup(1);
                }
                catch (Exception ex)
                {
                    InfoLog.write(string.Format("{0}:启动线程池失败:{1}", ErrorCodeInfo.ErrorStartThreadPool, ex.Message), true);
                    return false;
                }

                if (!ReadTaskStatus(DbPath, Config, ref errMsg))
                {
                    InfoLog.write(string.Format("{0}:读取任务的状态失败:{1}", ErrorCodeInfo.ErrorReadTaskStatusFailed, errMsg), true);
                    return false;
                }
                List<TaskInfo> tasks = new List<TaskInfo>();
                if (!ReadTaskInfos(DbPath, ref tasks, ref errMsg))
                {
                    InfoLog.write(string.Format("{0}:读取任务失败:{1}", ErrorCodeInfo.ErrorReadTaskFailed, errMsg), true);
                    return false;
                }
                // Each restored task is recorded and given a panel; unfinished, unpaused ones are
                // queued at once but stay waiting on the suspended pool.
                foreach (TaskInfo task in tasks)
                {
                    TaskInfos.Add(task);
                    ProcAssignTaskToPanel(task, splitContainer1.Panel1);
                }

                try
                {
                    // Failing to load pending status reports is logged but not fatal; the retry
                    // thread starts with whatever was read.
                    if (!ReadTaskStatusInfos(DbPath, StatusInfos, ref errMsg))
                    {
                        InfoLog.write(string.Format("{0}:{1}", ErrorCodeInfo.ErrorDealStatusFailed, errMsg), true);
                    }
                    // Both loops run as background threads, so they do not keep the process alive
                    // once the form exits.
                    Thread statusThread = new Thread(DealWithStatusProc);
                    statusThread.IsBackground = true;
                    statusThread.Start();
                    Thread udpThread = new Thread(UdpReceiveProc);
                    udpThread.IsBackground = true;
                    udpThread.Start();
                }
                catch (Exception ex)
                {
                    InfoLog.write(string.Format("{0}:启动基线程失败:{1}", ErrorCodeInfo.ErrorStartBaseThread, ex.Message), true);
                    return false;
                }
            }
            catch (Exception ex)
            {
                InfoLog.write(string.Format("{0}:初始化失败:{1}", ErrorCodeInfo.ErrorBaseInitFailed, ex.Message), true);
                return false;
            }
            // Reached only when this is the sole instance and every startup step succeeded.
            return true;
        }

        private void HelperForm_Load(object sender, EventArgs e)
        {
            notifyIcon1.Visible = true;
            //窗口已排好版,按页面宽度重排各页的任务
            for (int i = 0; i < 4; i++)
            {
                UpdateTabLayoutPanel(FlowPanelOfTab(i), i);
            }
            //窗口句柄已建立,工作线程可以回调界面了
            if (_smartThreadPool != null)
            {
                // Releases every item queued during Start, including the restored tasks.
                _smartThreadPool.Start();
                if (startArgs.Length > 0)
                {
                    // The command-line task goes directly to the pool rather than to a group, so
                    // the upload and download limits do not apply to it.
                    _smartThreadPool.QueueWorkItem(new WorkItemCallback(WorkerThreadSnapProc), startArgs[0]);
                }
            }
            if (Config.Update.AutoUpdate)
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                Config.Update.VersionCode = version.Major + "." + version.Minor;
                // BeginInvoke runs the update on another thread without waiting; no result is
                // collected.
                DeleUtils.DeleAutoUpdate deleAutoUpdate = new SystemAutoUpdater().Update;
                deleAutoUpdate.BeginInvoke(Config.Update, null, null);
            }
        }

        /// <summary>
        /// 接收后续启动通过UDP转来的任务
        /// </summary>
        private void UdpReceiveProc()
        {
            // Receive blocks until a datagram arrives; FormClosing closes the socket, which makes
            // it throw and lets the loop see the exit flag.
            while (!ExitDealingWithStatus)
            {
                try
                {
                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = udpReceiver.Receive(ref remote);
                    string task = Encoding.UTF8.GetString(data);
                    InfoLog.write("收到转交的任务", true);
                    // Each datagram is one task string, queued on the pool exactly like the
                    // startup argument.
                    _smartThreadPool.QueueWorkItem(new WorkItemCallback(WorkerThreadSnapProc), task);
                }
                catch (Exception ex)
                {
                    // After exit the exception from the closed socket ends the loop quietly;
                    // otherwise the error is logged and the loop pauses one second before
                    // receiving again.
                    if (!ExitDealingWithStatus)
                    {
                        InfoLog.write(string.Format("{0}:UDP数据接收异常:{1}", ErrorCodeInfo.ErrorUdpReceiveFailed, ex.Message), true);
                        Thread.Sleep(1000);
                    }
                }
            }
        }

        /// <summary>
        /// 重新上报失败的任务状态,成功后删除数据库中的记录
        /// </summary>
        private void DealWithStatusProc()
        {
            // Sends pending reports, drops each one that succeeds, then sleeps until the retry
            // interval passes or EventDealingWithStatus is set.
            while (!ExitDealingWithStatus)
            {
                try
                {
                    List<TaskStatusInfo> infos;
                    lock (StatusInfos)
                    {
                        // Works on a copy so other threads can add reports under the lock while
                        // slow network calls run.
                        infos = StatusInfos.ToList();
                    }
                    foreach (TaskStatusInfo info in infos)
                    {
                        string errMsg = string.Empty;
                        if (WebUtil.UpdateTaskStatusEx(info, ref errMsg) != 0)
                        {
                            // A nonzero result means the send failed; the report stays in
                            // StatusInfos for the next round.
                            continue;
                        }
                        lock (StatusInfos)
                        {
                            StatusInfos.Remove(info);
                        }
                        // Only reports marked InfoCommited touch the database after a successful
                        // send.
                        if (info.InfoCommited)
                        {
                            lock (lockDbOperation)
                            {
                                if (!UpdateTaskStatus(info, DbPath, out errMsg, true))
                                {
                                    InfoLog.write(string.Format("{0}:{1}", ErrorCodeInfo.ErrorDealStatusExceptionOccurs, errMsg), true);
                                }
                            }
                        }
                    }
                    int count;
                    lock (StatusInfos)
                    {
                        count = StatusInfos.Count;
                    }
                    // Example: with reports still failing and RetryInterval 10 the wait is 10000
                    // ms; RetryInterval 0 gives 5000 ms; with none left the thread waits until the
                    // event is set.
                    EventDealingWithStatus.WaitOne(count > 0 ? (Config.RetryInterval > 0 ? Config.RetryInterval * 1000 : 5000) : Timeout.Infinite);
                }
                catch (Exception ex)
                {
                    InfoLog.write(string.Format("{0}:{1}", ErrorCodeInfo.ErrorDealStatusBaseExceptionOccurs, ex.Message), true);
                    // The one-second pause keeps a repeating failure from spinning the loop.
                    Thread.Sleep(1000);
                }
            }
        }

        private void HelperForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Unless the configuration asks for exit or the tray menu requested it, closing only
            // hides the window and cancels the close.
            if (!Config.ExitOrMinisize && !ExitOnContextMenu)
            {
                //隐藏到托盘
                e.Cancel = true;
                this.Hide();
                notifyIcon1.Visible = true;
                WindowsStateShowing = false;
                return;
            }
            try
            {
                // The flag is set before the event so the woken status thread sees it at the top
                // of its loop and stops.
                ExitDealingWithStatus = true;
                EventDealingWithStatus.Set();
                if (udpReceiver != null)
                {
                    // Closing the socket breaks the blocking Receive in UdpReceiveProc.
                    udpReceiver.Close();
                }
                // Iterates a copy of the list and saves each panel's task before the process ends.
                foreach (UcTaskPanel panel in TaskPanels.ToList())
                {
                    UpdateTaskInfo(panel.UcTaskInfo);
                }
                notifyIcon1.Visible = false;
            }
            catch (Exception ex)
            {
                InfoLog.write(string.Format("{0}:退出异常:{1}", ErrorCodeInfo.ErrorExitFailed, ex.Message), true);
            }
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Relays out the newly selected tab's panels before refreshing what is shown.
            UpdateTabLayoutPanel(FlowPanelOfTab(tabControl1.SelectedIndex), tabControl1.SelectedIndex);
            UpdatePanelShow();
        }
        #endregion

        #region 委托的实现
        /// <summary>
        /// Index 3 and anything out of range, including -1 when no tab is selected, map to
        /// flowLayoutPanel4.
        /// </summary>
        private FlowLayoutPanel FlowPanelOfTab(int index)
        {
            switch (index)
            {
                case 0: return flowLayoutPanel1;
                case 1: return flowLayoutPanel2;
                case 2: return flowLayoutPanel3;
                default: return flowLayoutPanel4;
            }
        }

        /// <summary>
        /// 选择上传文件,每个文件生成一个新任务
        /// </summary>
        private bool ProcSelectUploadFile(TaskInfo task)
        {
            // The flag stays true for the whole modal dialog and is cleared in finally even if the
            // dialog throws.
            SelectingUploadFile = true;
            try
            {
                TaskAddForm form = new TaskAddForm(task.FileFilter);
                form.ShowDialog(this);
                if (form.AddTask)
                {
                    foreach (string file in form.TaskFiles)
                    {
                        // Each chosen file gets its own copy of the template task and a fresh
                        // 32-hex-digit id from the "N" format; three files give three tasks queued
                        // in order on the single-slot group.
                        TaskInfo fileTask = task.Copy();
                        fileTask.LocalFile = file;
                        fileTask.TaskFileId = Guid.NewGuid().ToString("N");
                        _groupItemsDealNewTask.QueueWorkItem(_cbDealNewTask, fileTask);
                    }
                }
                // False when the user cancelled, in which case nothing was queued.
                return form.AddTask;
            }
            finally
            {
                SelectingUploadFile = false;
            }
        }

        private void ProcShowSelectUploadFile()
        {
            // Activates every open TaskAddForm.
            foreach (Form form in Application.OpenForms)
            {
                if (form is TaskAddForm)
                {
                    form.Activate();
                }
            }
        }

        /// <summary>
        /// Restores the window, selects tab 1 (downloads in progress) and always returns 0.
        /// </summary>
        private int ProcShowWindowWhenIsDownload()
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.Activate();
            WindowsStateShowing = true;
            tabControl1.SelectedIndex = 1;
            return 0;
        }

        /// <summary>
        /// 完成的任务从正在传输页移到记录页
        /// </summary>
        private void ProcRemoveFinishedTaskPanel(FlowLayoutPanel panel)
        {
            // Any panel other than flowLayoutPanel1 is treated as the download side, so its
            // in-progress tab and its record tab are relaid out.
            if (panel == flowLayoutPanel1)
            {
                UpdateTabLayoutPanel(flowLayoutPanel1, 0);
                UpdateTabLayoutPanel(flowLayoutPanel3, 2);
            }
            else
            {
                UpdateTabLayoutPanel(flowLayoutPanel2, 1);
                UpdateTabLayoutPanel(flowLayoutPanel4, 3);
            }
        }

        /// <summary>
        /// 为任务建面板,放入对应页,未完成的任务排入上传或下载队列
        /// </summary>
        private bool ProcAssignTaskToPanel(TaskInfo taskInfo, Panel container)
        {
            UcTaskPanel ucPanel = new UcTaskPanel(taskInfo);
            ucPanel.deleDeleteTaskPanel = this.ProcDeleteTaskPanel;
            // The lambda reads ucPanel.UcTaskInfo when it is called, so it reports the panel's
            // current unique id.
            ucPanel.deleUpdateBagTotalInfo = (bag, fileLength, updateTotal) =>
                ProcUpdateBagTotalInfo(ucPanel.UcTaskInfo.TaskFileUniqueId, bag, fileLength, updateTotal);
            // Right click forwards to the same handler as a click on the flow panel itself,
            // passing the panel's container; left click selects, with Shift for a range.
            ucPanel.MouseClick += (sender, e) =>
            {
                if (e.Button == MouseButtons.Right)
                {
                    OnTaskFlowPanelClicked(ucPanel.Parent, e);
                }
                else if (e.Button == MouseButtons.Left)
                {
                    ProcUpdateSelectedPanelEx(ucPanel, e, (Control.ModifierKeys & Keys.Shift) == Keys.Shift);
                }
            };
            TaskPanels.Add(ucPanel);

            bool finished = taskInfo.StatusId == HelperConfig.FinishedStatusId;
            // Example: a finished upload gives 0 + 2 = 2 (upload records); an unfinished download
            // gives 1 + 0 = 1.
            int tabIndex = (taskInfo.UploadOrDownload ? 0 : 1) + (finished ? 2 : 0);
            UpdateTabLayoutPanel(FlowPanelOfTab(tabIndex), tabIndex);
            // The refresh timer runs only for unfinished tasks.
            ucPanel.timerShowUpdate.Enabled = !finished;
            //暂停的任务等用户继续
            if (!finished && taskInfo.StatusId != HelperConfig.PausedStatusId)
            {
                taskInfo.Queueing = true;
                if (taskInfo.UploadOrDownload)
                {
                    _groupItemsDealUploadTask.QueueWorkItem(_cbDealUploadTask, ucPanel);
                }
                else
                {
                    _groupItemsDealDownloadTask.QueueWorkItem(_cbDealDownloadTask, ucPanel);
                }
            }
            return true;
        }

        private bool ProcTooltipShowNewTask(bool upload)
        {
            // The balloon is requested for 3000 ms.
            notifyIcon1.ShowBalloonTip(3000, "文件传输助手", upload ? "新的上传任务已加入" : "新的下载任务已加入", ToolTipIcon.Info);
            return true;
        }

        /// <summary>
        /// 从所在页和任务列表中去掉面板
        /// </summary>
        private bool ProcDeleteTaskPanel(UcTaskPanel panel)
        {
            // The timer is stopped before the panel leaves its container and the list.
            panel.timerShowUpdate.Enabled = false;
            if (panel.Parent != null)
            {
                panel.Parent.Controls.Remove(panel);
            }
            TaskPanels.Remove(panel);
            return true;
        }

        /// <summary>
        /// 左键选中面板,按住Shift时选中从上次选中的面板到此面板之间的全部
        /// </summary>
        public void ProcUpdateSelectedPanelEx(UcTaskPanel panel, MouseEventArgs mouseEventArgs, bool shiftKeyPressed)
        {
            // Panels outside a flow panel cannot be selected and the click is ignored.
            FlowLayoutPanel owner = panel.Parent as FlowLayoutPanel;
            if (owner == null)
            {
                return;
            }
            int to = owner.Controls.IndexOf(panel);
            // from is -1 without Shift, without an anchor, or when the anchor sits in another flow
            // panel, where IndexOf returns -1.
            int from = (shiftKeyPressed && CurrentSelectedPanel != null) ? owner.Controls.IndexOf(CurrentSelectedPanel) : -1;
            for (int i = 0; i < owner.Controls.Count; i++)
            {
                UcTaskPanel item = (UcTaskPanel)owner.Controls[i];
                // Example: anchor at index 4 and click at index 1 selects panels 1 to 4 and clears
                // the rest; a single click selects only the clicked panel.
                item.Selected = from == -1 ? i == to : (i >= Math.Min(from, to) && i <= Math.Max(from, to));
                item.DeleUpdateUcTaskPanel();
            }
            // Range clicks keep the anchor, so successive Shift clicks all extend from the same
            // panel.
            if (from == -1)
            {
                CurrentSelectedPanel = panel;
            }
            CurrentSelectedMouseEventArgs = mouseEventArgs;
        }

        /// <summary>
        /// 已下载过的任务,在界面线程上询问是否重新下载
        /// </summary>
        public bool DeleContinueDownloadWhenExist(TaskInfo info)
        {
            // Worker threads call this; Invoke reruns it on the UI thread and blocks until the
            // user answers.
            if (this.InvokeRequired)
            {
                return (bool)this.Invoke(new DeleUtils.DeleContinueDownloadWhenExist(DeleContinueDownloadWhenExist), info);
            }
            // Returns true only when the user answers Yes.
            return DialogResult.Yes == MessageBox.Show(string.Format("<{0}>已经下载过，是否重新下载？", info.TaskFileName), "提示", MessageBoxButtons.YesNo);
        }
        #endregion
    }
}
