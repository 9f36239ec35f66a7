/*
 * Handles the task-list commands of the helper window for its four tabs. Index 0 holds active
 * uploads, 1 active downloads, 2 upload records and 3 download records. DownloadBagResource turns
 * a bag task into a list of items. It fetches that list over HTTP, checks the item names, records
 * them through the Sync methods and queues one work item per entry on the bag group, then blocks
 * until that group is idle. The menu and toolbar handlers pause, resume, delete and select panels.
 * They share each panel's UcTaskInfo.StatusId and Queueing flag, which keeps a panel from being
 * queued twice. Delete handlers pause first and then clear the panel.
 */
namespace ElneTor
{
    using ElneTor.Entities;
    using ElneTor.Utils;
    using ElneTor.Views;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using Amib.Threading;

    public partial class HelperForm : Form
    {
        /// <summary>
        /// Returns 0 once every item has been queued and processed, or 4 on any failure, with
        /// errMsg set on most failure paths. Runs synchronously and ends with WaitForIdle, so the
        /// calling thread is held for the whole bag download. errMsg is passed by ref through
        /// WebUtil, SerializeUtils and the Sync calls, so a later step can overwrite an earlier
        /// message.
        /// </summary>
        public int DownloadBagResource(UcTaskPanel taskPanel, ref string errMsg)
        {
            string downResStr = string.Empty;
            string resPath = string.Empty;
            int retCode = 0;
            try
            {
                resPath = taskPanel.UcTaskInfo.OssInfoUrl;
                if (!resPath.StartsWith("https://") && !resPath.StartsWith("http://"))
                {
                    resPath = "http://" + resPath;
                }
                if (!resPath.EndsWith("="))
                {
                    resPath += "=";
                }
                resPath += taskPanel.UcTaskInfo.TaskUniqueId;

                // GET with the task's cookies and a 10000 ms timeout. A return of 0 means
                // downResStr holds the response body.
                if (WebUtil.WebMessageEx(resPath, taskPanel.UcTaskInfo.CookieInfo, ref downResStr, ref errMsg, "GET", "", 10000, "utf-8", "") == 0)
                {
                    retCode = 0;
                }
                else
                {
                    InfoLog.write("资源包信息获取失败： " + resPath, true);
                    retCode = 4;
                    return retCode;
                }

                Bag_List bagList = null;
                object ret = null;
                // The response must deserialize as a Bag_List. A deserializer failure, a null
                // result, a success field other than "true" (compared case-insensitively), a null
                // res_list and an empty res_list each end with 4.
                if (SerializeUtils.Deserialize(downResStr, typeof(Bag_List), ref ret, ref errMsg) == 0)
                {
                    bagList = ret as Bag_List;
                    if (bagList == null)
                    {
                        errMsg = "资源包信息序列化失败";
                        InfoLog.write("资源包信息序列化失败,bagList为空", true);
                        retCode = 4;
                    }
                    else
                    {
                        if (string.Compare(bagList.success, "true", true) != 0 || bagList.res_list == null)
                        {
                            errMsg = "资源包信息序列化失败,resList为空";
                            InfoLog.write("资源包信息序列化失败, resList为空或success为false", true);
                            retCode = 4;
                        }
                        else
                        {
                            if (bagList.res_list.Count == 0)
                            {
                                errMsg = "空的资源包";
                                InfoLog.write("这是一个空的资源包", true);
                                retCode = 4;
                            }
                            else
                            {
                                // Each bag gets its own folder named after TaskFileName under the
                                // configured download path. A backslash is inserted when the
                                // configured path lacks one. The folder is created before the item
                                // names are validated, so it stays even when validation rejects
                                // the bag.
                                string bagFolder = Config.DownloadFileSavePath;
                                if (!bagFolder.EndsWith("\\"))
                                {
                                    bagFolder += "\\";
                                }
                                bagFolder += taskPanel.UcTaskInfo.TaskFileName;

                                DirectoryInfo di = new DirectoryInfo(bagFolder);
                                if (!di.Exists)
                                {
                                    di.Create();
                                }

                                // The progress total is the number of items, set before any item
                                // is checked or queued.
                                taskPanel.UcTaskInfo.UDTotal = Convert.ToUInt64(bagList.res_list.Count);

                                // Rejects the whole bag if two items resolve to the same file
                                // name. For example, two items titled "a" with format "mp4" would
                                // both save to a.mp4. The comparison is the default ordinal one,
                                // so it is case-sensitive.
                                List<string> allTitile = new List<string>();
                                bool bHaveDup = false;
                                string titileSuffix = string.Empty;
                                foreach (Bag iBag in bagList.res_list)
                                {
                                    // Keys on the name the save path below uses: the title, or the
                                    // file_id for an untitled item, with the format.
                                    titileSuffix = (string.IsNullOrEmpty(iBag.title) ? iBag.file_id : iBag.title) + "." + iBag.res_format;
                                    if (allTitile.Contains(titileSuffix))
                                    {
                                        bHaveDup = true;
                                        break;
                                    }
                                    allTitile.Add(titileSuffix);
                                }

                                if (bHaveDup)
                                {
                                    errMsg = "资源包内有相同名称相同格式的资源";
                                    return 4;
                                }

                                // Gives every item a full save path and checks all of them before
                                // anything is written to the database or queued. One bad name
                                // therefore rejects the bag with nothing queued.
                                foreach (Bag info in bagList.res_list)
                                {
                                    info.save_path = bagFolder;
                                    if (!string.IsNullOrEmpty(info.title))
                                    {
                                        info.save_path = info.save_path.EndsWith("\\") ? info.save_path + info.title + "." + info.res_format : info.save_path +"\\" + info.title + "." + info.res_format;
                                    }
                                    else
                                    {
                                        info.save_path = info.save_path.EndsWith("\\") ? info.save_path + info.file_id + "." + info.res_format : info.save_path + "\\" + info.file_id + "." + info.res_format;
                                    }
                                    // Rejects a title or file_id that escapes bagFolder, such as
                                    // one containing "..\".
                                    if (!IsPathInsideFolder(bagFolder, info.save_path))
                                    {
                                        errMsg = "资源包内资源名称无效";
                                        InfoLog.write("资源包内资源名称无效: " + info.save_path, true);
                                        return 4;
                                    }
                                }

                                // Records the item count for the task, then one row per item,
                                // before the queue loop. Neither Sync return value is checked
                                // here; only errMsg can change.
                                SyncBagExecuteInfo(DbPath, taskPanel.UcTaskInfo.TaskFileUniqueId.ToString(),
                                    bagList.res_list.Count.ToString(), ref errMsg);

                                foreach (Bag info in bagList.res_list)
                                {
                                    SyncBagInfo(DbPath, info, taskPanel.UcTaskInfo.TaskFileUniqueId.ToString(), ref errMsg);
                                    // Each work item carries the panel and one Bag. The callback
                                    // _cbDealDownloadBagTask runs it on the bag group, whose
                                    // concurrency this file does not set.
                                    _groupItemsDealDownloadBagTask.QueueWorkItem(_cbDealDownloadBagTask, new BagDealInfo() { TaskPanel = taskPanel, BagInfo = info, });
                                }
                                // Blocks until every queued bag item has finished or been
                                // cancelled. Pausing the download tab cancels this group, which
                                // lets the wait end. retCode is not changed after this point.
                                _groupItemsDealDownloadBagTask.WaitForIdle();
                            }
                        }
                    }
                }
                else
                {
                    errMsg = "资源包信息序列化失败";
                    InfoLog.write("资源包信息序列化失败", true);
                    retCode = 4;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                retCode = 4;
            }
            return retCode;
        }


        /// <summary>
        /// True only if path resolves to a location strictly below folder. Both paths are made
        /// absolute with Path.GetFullPath, which may throw on malformed input.
        /// DownloadBagResource's catch turns such a throw into 4.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            string baseFull = Path.GetFullPath(folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            // GetFullPath resolves "..", so "D:\dl\pkg\..\x.mp4" becomes "D:\dl\x.mp4" and fails
            // the prefix "D:\dl\pkg\". The added trailing separator keeps "D:\dl\pkg2\x" from
            // matching "D:\dl\pkg". The length test rejects a path equal to the folder itself.
            // Case is ignored to match Windows path rules.
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase) && full.Length > baseFull.Length;
        }

        /// <summary>
        /// Marks every panel selected and asks each to redraw. Every control in the panel must be a
        /// UcTaskPanel, because the foreach casts each one and throws on anything else.
        /// </summary>
        public void SelectAllTaskPanel(FlowLayoutPanel panel)
        {
            if (panel != null)
            {
                foreach (UcTaskPanel taskPanel in panel.Controls)
                {
                    taskPanel.Selected = true;
                    taskPanel.DeleUpdateUcTaskPanel();
                }
            }
        }

        /// <summary>
        /// Opens the settings dialog and applies its values only if the dialog reports Configed.
        /// New concurrency limits take effect on the upload and download groups immediately. The
        /// thread pool is then sized to their sum plus two, so limits of 3 and 2 give MaxThreads 7.
        /// The bag group's concurrency is not touched here.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            UDConfigForm iForm = new UDConfigForm(Config, DbPath);
            iForm.ShowDialog();
            if (iForm.Configed)
            {
                Config.MaxDownloadConcurrency = Convert.ToInt32(iForm.MaxDownload);
                Config.MaxUploadConcurrency = Convert.ToInt32(iForm.MaxUpload);
                Config.DownloadFileSavePath = iForm.DownSavePath;
                Config.NeverConfirm = iForm.NeverConfirm;
                Config.ExitOrMinisize = iForm.ExitOrMinisize;

                _groupItemsDealDownloadTask.Concurrency = Config.MaxDownloadConcurrency;
                _groupItemsDealUploadTask.Concurrency = Config.MaxUploadConcurrency;

                _smartThreadPool.MaxThreads = _groupItemsDealDownloadTask.Concurrency + _groupItemsDealUploadTask.Concurrency + 2;
            }
        }

        /// <summary>
        /// Pauses every panel on the current active tab. Cancelling a group acts on that group's
        /// work items, and then every panel is flagged paused and not queued, so Resume can queue
        /// it again. Tabs 2 and 3 fall through the switch and nothing happens. Unlike pausing a
        /// selected upload, this path does not close an SFTP helper or stop its thread.
        /// </summary>
        private void PauseAll_Click(object sender, EventArgs e)
        {
            switch (tabControl1.SelectedIndex)
            {
                case 0:
                    {
                        //UI_PAUSE_ALL实现
                        if (_groupItemsDealUploadTask != null)
                        {
                            _groupItemsDealUploadTask.Cancel();
                        }
                        foreach (UcTaskPanel taskPanel in flowLayoutPanel1.Controls)
                        {
                            taskPanel.UcTaskInfo.StatusId = HelperConfig.PausedStatusId;
                            taskPanel.UcTaskInfo.Queueing = false;
                        }
                    }
                    break;
                // The bag group is cancelled before the download group, which releases a
                // DownloadBagResource call blocked in WaitForIdle.
                case 1:
                    {
                        //UI_PAUSE_ALL实现
                        if (_groupItemsDealDownloadBagTask != null)
                        {
                            _groupItemsDealDownloadBagTask.Cancel();
                        }
                        if (_groupItemsDealDownloadTask != null)
                        {
                            _groupItemsDealDownloadTask.Cancel();
                        }
                        foreach (UcTaskPanel taskPanel in flowLayoutPanel2.Controls)
                        {
                            taskPanel.UcTaskInfo.StatusId = HelperConfig.PausedStatusId;
                            taskPanel.UcTaskInfo.Queueing = false;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Requeues every panel on the current active tab whose Queueing flag is false. Setting
        /// Queueing before QueueWorkItem keeps a second click from queueing the same panel twice.
        /// Nothing happens if the group or its callback is null. Bag items are not requeued
        /// directly, only the download task panels.
        /// </summary>
        private void ResumeAll_Click(object sender, EventArgs e)
        {
            switch (tabControl1.SelectedIndex)
            {
                case 0:
                    {
                        if (_groupItemsDealUploadTask != null && _cbDealUploadTask != null)
                        {
                            foreach (UcTaskPanel taskPanel in flowLayoutPanel1.Controls)
                            {
                                if (!taskPanel.UcTaskInfo.Queueing)
                                {
                                    taskPanel.UcTaskInfo.StatusId = HelperConfig.ExecutingStatusId;
                                    taskPanel.UcTaskInfo.Queueing = true;
                                    _groupItemsDealUploadTask.QueueWorkItem(_cbDealUploadTask, taskPanel);
                                }
                            }
                        }
                    }
                    break;
                case 1:
                    {
                        if (_groupItemsDealDownloadTask != null && _cbDealDownloadTask != null)
                        {
                            foreach (UcTaskPanel taskPanel in flowLayoutPanel2.Controls)
                            {
                                if (!taskPanel.UcTaskInfo.Queueing)
                                {
                                    taskPanel.UcTaskInfo.StatusId = HelperConfig.ExecutingStatusId;
                                    taskPanel.UcTaskInfo.Queueing = true;
                                    _groupItemsDealDownloadTask.QueueWorkItem(_cbDealDownloadTask, taskPanel);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Deletes every task on the active upload or download tab after confirmation. The
        /// delete-file option is offered only on the download tab. PauseAll_Click runs first and
        /// reads the same SelectedIndex, so the tasks being cleared are stopped first.
        /// ClearFlowPanel receives true as its last argument here and false in the delete-selected
        /// handler, and the two otherwise pass the same arguments.
        /// </summary>
        private void DeleteAll_Click(object sender, EventArgs e)
        {
            bool bDownLoad = (tabControl1.SelectedIndex == 1);//是否为下载面板
            DsDeleteTaskForm deleteTaskForm = new DsDeleteTaskForm();
            deleteTaskForm.ShowDeleteFile = bDownLoad;
            deleteTaskForm.DeleteTaskTitle = "";
            deleteTaskForm.DeleteTaskText = string.Format("是否将所有正在{0}的任务删除吗？", bDownLoad ? "下载" : "上传");
            deleteTaskForm.ShowDialog();
            if (deleteTaskForm.DeleteTask)
            {
                //先停止
                PauseAll_Click(null, null);

                switch (tabControl1.SelectedIndex)
                {
                    //正在上传
                    case 0:
                        {
                            ClearFlowPanel(flowLayoutPanel1, false, deleteTaskForm.DeleteFile, true);
                        }
                        break;
                    //正在下载
                    case 1:
                        {
                            ClearFlowPanel(flowLayoutPanel2, false, deleteTaskForm.DeleteFile, true);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// 处理各分页面的空白区域右键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTaskFlowPanelClicked(object sender, MouseEventArgs e)
        {
            // Only a FlowLayoutPanel sender is handled. Anything else is logged and ignored.
            FlowLayoutPanel panel = sender as FlowLayoutPanel;
            if (panel == null)
            {
                InfoLog.write("异常的面板点击事件", true);
                return;
            }
            ContextMenuStrip contexMenu = null;
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    // Maps the panel name to its context menu and sets the delete item's label.
                    // Active panels 1 and 2 use contextMenuStrip2 and label 删除所选ToolStripMenuItem.
                    // Record panels 3 and 4 use contextMenuStrip3 and label
                    // 删除所选任务ToolStripMenuItem. An unknown name leaves contexMenu null, so no menu
                    // appears.
                    switch (panel.Name)
                    {
                        case "flowLayoutPanel1"://上传的任务面板
                            panel = flowLayoutPanel1;
                            删除所选ToolStripMenuItem.Text = "删除任务";
                            contexMenu = contextMenuStrip2;
                            break;
                        case "flowLayoutPanel2"://下载的任务面板
                            panel = flowLayoutPanel2;
                            删除所选ToolStripMenuItem.Text = "删除任务";
                            contexMenu = contextMenuStrip2;
                            break;
                        case "flowLayoutPanel3"://上传的记录
                            panel = flowLayoutPanel3;
                            删除所选任务ToolStripMenuItem.Text = "删除记录";
                            contexMenu = contextMenuStrip3;
                            break;
                        case "flowLayoutPanel4"://下载的记录
                            panel = flowLayoutPanel4;
                            删除所选任务ToolStripMenuItem.Text = "删除记录";
                            contexMenu = contextMenuStrip3;
                            break;
                    }
                    if (panel != null && contexMenu != null)
                    {
                        if (panel.Controls.Count == 0)
                        {
                            return ;
                        }
                        //在图形界面删除
                        bool bSelected = false;
                        bool bNoSelect = false;
                        // Hit-tests the cursor against each panel's bounds in screen coordinates,
                        // converted with PointToScreen, edges included. A click on a selected
                        // panel shows the menu as is. A click on an unselected panel first passes
                        // it to ProcUpdateSelectedPanelEx. A click that misses every panel shows
                        // no menu, because both flags stay false.
                        Point p = Cursor.Position;
                        UcTaskPanel clickPanel = null;
                        foreach (UcTaskPanel item in panel.Controls)
                        {
                            clickPanel = item;
                            Point point = panel.PointToScreen(new Point(item.Bounds.Left, item.Bounds.Top));
                            if (p.X >= point.X && p.X <= (point.X + item.Width) && p.Y >= point.Y && p.Y <= (point.Y + item.Height))
                            {
                                if (item.Selected)
                                {
                                    bSelected = true;
                                    break;
                                }
                                bSelected = false;
                                bNoSelect = true;
                                break;
                            }
                        }
                        if (bSelected)
                        {
                            contexMenu.Show(p);
                        }
                        if (bNoSelect)
                        {
                            this.ProcUpdateSelectedPanelEx(clickPanel, e, false);
                            contexMenu.Show(p);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Deletes the selected records on tab 2 or 3 after confirmation. On tabs 0 and 1 the
        /// dialog still opens, but no case of the second switch matches, so nothing is cleared.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        private void 删除所选任务ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool bDownLoad = false;//是否为下载面板
            try
            {
                string confirmText = string.Empty;
                switch (tabControl1.SelectedIndex)
                {
                    //上传的记录
                    case 2:
                        {
                            // confirmText stays empty on tabs other than the two record tabs.
                            confirmText = string.Format("您确认要将所有选择的{0}任务记录删除吗？", "上传");
                        }
                        break;
                    //下载的记录
                    case 3:
                        {
                            confirmText = string.Format("您确认要将所有选择的{0}任务记录删除吗？", "下载");
                            bDownLoad = true;
                        }
                        break;
                }

                DsDeleteTaskForm deleteTaskForm = new DsDeleteTaskForm();
                deleteTaskForm.DeleteTaskTitle = "";
                deleteTaskForm.DeleteTaskText = confirmText;
                deleteTaskForm.ShowDeleteFile = bDownLoad;
                deleteTaskForm.ShowDialog();
                if (deleteTaskForm.DeleteTask)
                {
                    switch (tabControl1.SelectedIndex)
                    {
                        //上传的记录
                        case 2:
                            {
                                ClearFlowPanel(flowLayoutPanel3, true, false, false);
                            }
                            break;
                        //下载的记录
                        case 3:
                            {
                                // The third argument to ClearFlowPanel follows the dialog's
                                // delete-file choice. That choice is shown only for download
                                // records, so upload records always pass false.
                                if (deleteTaskForm.DeleteFile)
                                {
                                    ClearFlowPanel(flowLayoutPanel4, true, true, false);
                                }
                                else
                                {
                                    ClearFlowPanel(flowLayoutPanel4, true, false, false);
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                InfoLog.write("清除已完成失败:" + ex.Message, true);
            }
        }

        /// <summary>
        /// Pauses only the selected panels on the active tab by setting them paused and not queued.
        /// Uploads that run over SFTP are also stopped: the helper is closed and cleared, and the
        /// upload thread is aborted. Any exception from either step is ignored, and
        /// ThreadSftpUpload is always set to null afterwards. Downloads change only their flags.
        /// </summary>
        private void 暂停所选ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            switch (tabControl1.SelectedIndex)
            {
                case 0:
                    {
                        foreach (UcTaskPanel taskPanel in flowLayoutPanel1.Controls)
                        {
                            if (taskPanel.Selected)
                            {
                                taskPanel.UcTaskInfo.StatusId = HelperConfig.PausedStatusId;
                                taskPanel.UcTaskInfo.Queueing = false;
                                if (taskPanel.SftpUpload)
                                {
                                    try
                                    {
                                        if (taskPanel.helper != null)
                                        {
                                            taskPanel.helper.Close();
                                            taskPanel.helper = null;
                                        }
                                    }
                                    catch
                                    { 

                                    }
                                    try
                                    {
                                        if (taskPanel.ThreadSftpUpload != null)
                                        {
                                            taskPanel.ThreadSftpUpload.Abort();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
 
                                    }
                                    finally
                                    {
                                        taskPanel.ThreadSftpUpload = null;
                                    }
                                }
                            }
                        }
                    }
                    break;
                case 1:
                    {
                        foreach (UcTaskPanel taskPanel in flowLayoutPanel2.Controls)
                        {
                            if (taskPanel.Selected)
                            {
                                taskPanel.UcTaskInfo.StatusId = HelperConfig.PausedStatusId;
                                taskPanel.UcTaskInfo.Queueing = false;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Requeues only the selected panels that are not already queued. It keeps the same
        /// Queueing guard as ResumeAll_Click, and does nothing when the group or callback is null.
        /// </summary>
        private void 继续所选ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            switch (tabControl1.SelectedIndex)
            {
                //正在上传
                case 0:
                    {
                        if (_groupItemsDealUploadTask != null && _cbDealUploadTask != null)
                        {
                            foreach (UcTaskPanel taskPanel in flowLayoutPanel1.Controls)
                            {
                                if (taskPanel.Selected)
                                {
                                    if (!taskPanel.UcTaskInfo.Queueing)
                                    {
                                        taskPanel.UcTaskInfo.StatusId = HelperConfig.ExecutingStatusId;
                                        taskPanel.UcTaskInfo.Queueing = true;
                                        _groupItemsDealUploadTask.QueueWorkItem(_cbDealUploadTask, taskPanel);
                                    }
                                }
                            }
                        }
                    }
                    break;
                //正在下载
                case 1:
                    {
                        if (_groupItemsDealDownloadTask != null && _cbDealDownloadTask != null)
                        {
                            foreach (UcTaskPanel taskPanel in flowLayoutPanel2.Controls)
                            {
                                if (taskPanel.Selected)
                                {
                                    if (!taskPanel.UcTaskInfo.Queueing)
                                    {
                                        taskPanel.UcTaskInfo.StatusId = HelperConfig.ExecutingStatusId;
                                        taskPanel.UcTaskInfo.Queueing = true;
                                        _groupItemsDealDownloadTask.QueueWorkItem(_cbDealDownloadTask, taskPanel);
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Like DeleteAll_Click, but it pauses and clears only the selected panels. The
        /// selection-only pause handler runs first, on the same tab that is then cleared.
        /// </summary>
        private void 删除所选ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool bDownLoad = (tabControl1.SelectedIndex == 1);//是否为下载面板
            DsDeleteTaskForm deleteTaskForm = new DsDeleteTaskForm();
            deleteTaskForm.ShowDeleteFile = bDownLoad;
            deleteTaskForm.DeleteTaskTitle = "";
            deleteTaskForm.DeleteTaskText = string.Format("您确认要将所有选择的{0}任务删除吗？", bDownLoad ? "下载" : "上传");
            deleteTaskForm.ShowDialog();
            if (deleteTaskForm.DeleteTask)
            {
                //先停止
                暂停所选ToolStripMenuItem_Click(null, null);

                switch (tabControl1.SelectedIndex)
                {
                    //正在上传
                    case 0:
                        {
                            ClearFlowPanel(flowLayoutPanel1, false, deleteTaskForm.DeleteFile, false);
                        }
                        break;
                    //正在下载
                    case 1:
                        {
                            ClearFlowPanel(flowLayoutPanel2, false, deleteTaskForm.DeleteFile, false);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Select-all for the record tabs, 2 and 3. Other tabs leave curPanel null and nothing is
        /// selected.
        /// </summary>
        private void 全选ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FlowLayoutPanel curPanel = null;
            switch (tabControl1.SelectedIndex)
            {
                //上传的记录
                case 2:
                    {
                        curPanel = flowLayoutPanel3;
                    }
                    break;
                //下载的记录
                case 3:
                    {
                        curPanel = flowLayoutPanel4;
                    }
                    break;
            }
            if (curPanel != null)
            {
                SelectAllTaskPanel(curPanel);
            }
        }

        /// <summary>
        /// Select-all for the active tabs, 0 and 1. Record tabs are handled by
        /// 全选ToolStripMenuItem_Click.
        /// </summary>
        private void 全选ToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            FlowLayoutPanel curPanel = null;
            switch (tabControl1.SelectedIndex)
            {
                //正在上传
                case 0:
                    {
                        curPanel = flowLayoutPanel1;
                    }
                    break;
                //正在下载
                case 1:
                    {
                        curPanel = flowLayoutPanel2;
                    }
                    break;
            }
            if (curPanel != null)
            {
                SelectAllTaskPanel(curPanel);
            }
        }



        /// <summary>
        /// Disposes the designer's component container only on an explicit dispose, not on
        /// finalization, then lets the base Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
