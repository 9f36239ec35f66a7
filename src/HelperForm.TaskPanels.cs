/*
 * Manages the task panels shown on the helper form's four tabs: unfinished uploads, unfinished
 * downloads, upload records and download records. ClearFlowPanel marks the matching tasks as
 * deleted and saves that through UpdateTaskInfo. It then removes their panels or hands them to a
 * delegate, optionally deletes their files, and rebuilds the tab through UpdateTabLayoutPanel.
 * That call refills the FlowLayoutPanel from the shared TaskPanels list through
 * ProcUpdateTabLayoutPanel, sizes panels for a scroll bar and sets the tab title and background.
 * Tray menu handlers show the window and restart panel timers, switch tabs by index arithmetic,
 * exit, or apply new concurrency settings. Two helpers format a TaskStringEx as JSON members and a
 * Filter list as description and pattern pairs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ElneTor.Views;
using System.IO;
using ElneTor.Entities;
using ElneTor.Utils;
using System.Web;
using ElneTor.Properties;
using Amib.Threading;

namespace ElneTor
{
    public partial class HelperForm : Form
    {
        #region 添加面板到LayoutPanel
        /// <summary>
        /// Deletes task panels from one tab. finished chooses between finished tasks and all the
        /// others. defaultClear true takes every such panel, while false takes only those whose
        /// Selected flag is set. deleteFile also removes the task's files from disk. Each target
        /// gets TaskDeletedStatusId, saved with UpdateTaskInfo before any cleanup. Finished targets
        /// are then removed from the layout and TaskPanels and disposed, while unfinished ones are
        /// passed to their deleDeleteTaskPanel delegate. Finally the tab is rebuilt, chosen by the
        /// panel's name.
        /// </summary>
        public void ClearFlowPanel(FlowLayoutPanel panelLayout, Boolean finished = true, Boolean deleteFile = true, Boolean defaultClear = true)//清空panel
        {
            int count = 0;
            int nTotalCount = panelLayout.Controls.Count;
            // An empty panel does no deleting and goes straight to the tab rebuild at the end.
            if (nTotalCount != 0)
            {
                if (nTotalCount > 0)
                {
                    if (defaultClear)
                    {
                        if (finished)
                        {
                            // Walks from the last control down to the first because RemoveAt
                            // shifts every later index down by one. With three controls the loop
                            // visits indexes 2, 1 and 0, so removing one never moves a control
                            // that has not been visited yet.
                            for (int i = nTotalCount; i > 0; i--)
                            {
                                var ucPan = panelLayout.Controls[i - 1] as UcTaskPanel;
                                if (ucPan.UcTaskInfo.StatusId == HelperConfig.FinishedStatusId) //完成的
                                {
                                    // Status is changed and saved first, so the stored record
                                    // already says deleted even if a file removal below fails and
                                    // is only logged.
                                    ucPan.UcTaskInfo.StatusId = HelperConfig.TaskDeletedStatusId;
                                    UpdateTaskInfo(ucPan.UcTaskInfo);
                                    // Taking the panel out of both the layout and the shared
                                    // TaskPanels list keeps the next rebuild by
                                    // ProcUpdateTabLayoutPanel from adding it back.
                                    panelLayout.Controls.RemoveAt(i - 1);
                                    TaskPanels.Remove(ucPan);
                                    // Stops the panel's timerShowUpdate so it no longer fires for
                                    // a control that is about to be disposed. A panel without a
                                    // timer is skipped.
                                    if (ucPan.timerShowUpdate != null)
                                    {
                                        ucPan.timerShowUpdate.Enabled = false;
                                    }

                                    // File removal is optional. With deleteFile false the task is
                                    // still marked deleted and removed, but its files stay on
                                    // disk.
                                    if (deleteFile)
                                    {
                                        //上传
                                        if (ucPan.UcTaskInfo.UploadOrDownload)
                                        {
                                            // For an upload (UploadOrDownload true) the file in
                                            // LocalFile is removed. A missing file is skipped, and
                                            // a failed delete is logged while the loop moves on to
                                            // the next panel.
                                            if (File.Exists(ucPan.UcTaskInfo.LocalFile))
                                            {
                                                try
                                                {
                                                    File.Delete(ucPan.UcTaskInfo.LocalFile);
                                                }
                                                catch (Exception ex)
                                                {
                                                    ElneTor.Utils.InfoLog.write("删除任务时删除文件异常：" + ex.Message, true);
                                                }
                                            }
                                        }
                                        else //下载
                                        {
                                            // For a download, an empty or null TaskUniqueId means
                                            // RemoteFile names a single file. Otherwise RemoteFile
                                            // names a folder.
                                            if (String.IsNullOrEmpty(ucPan.UcTaskInfo.TaskUniqueId))//通用文件
                                            {
                                                //删除文件
                                                if (File.Exists(ucPan.UcTaskInfo.RemoteFile))
                                                {
                                                    try
                                                    {
                                                        File.Delete(ucPan.UcTaskInfo.RemoteFile);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ElneTor.Utils.InfoLog.write("删除任务时删除文件异常：" + ex.Message, true);
                                                    }
                                                }
                                            }
                                            else //原文
                                            {
                                                //删除文件夹
                                                if (Directory.Exists(ucPan.UcTaskInfo.RemoteFile))
                                                {
                                                    try
                                                    {
                                                        // The true argument makes the delete recursive, so a
                                                        // folder that still holds files and subfolders is
                                                        // removed as a whole.
                                                        Directory.Delete(ucPan.UcTaskInfo.RemoteFile, true);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ElneTor.Utils.InfoLog.write("删除任务时删除文件异常：" + ex.Message, true);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // For SFTP uploads the panel's helper connection is closed.
                                    // Any exception from closing is swallowed so the panel is
                                    // still disposed below.
                                    try
                                    {
                                        if (ucPan.SftpUpload && ucPan.helper != null)
                                        {
                                            ucPan.helper.Close();
                                            // With helper set to null, the null check above skips
                                            // the close on any later pass over the same panel.
                                            ucPan.helper = null;
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    // Dispose comes last, after the panel has left the control
                                    // collection and its fields have been used for the cleanup.
                                    ucPan.Dispose();
                                }
                                else
                                {
                                    if (ucPan.Visible)
                                    {
                                        count++;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Same backward walk, now over every panel whose task is not finished.
                            for (int i = nTotalCount; i > 0; i--)
                            {
                                var ucPan = panelLayout.Controls[i - 1] as UcTaskPanel;
                                if (ucPan.UcTaskInfo.StatusId != HelperConfig.FinishedStatusId)
                                {
                                    //先改状态 然后更新到数据库
                                    ucPan.UcTaskInfo.StatusId = HelperConfig.TaskDeletedStatusId;
                                    UpdateTaskInfo(ucPan.UcTaskInfo);

                                    // Queueing is cleared before the delegate runs, so the
                                    // delegate receives a task already marked as not queued. This
                                    // branch itself neither removes the panel from the layout or
                                    // TaskPanels nor disposes it; any of that is left to the
                                    // delegate.
                                    ucPan.UcTaskInfo.Queueing = false;
                                    // When no delegate is attached, nothing beyond the status
                                    // change, file removal and SFTP close happens to this panel.
                                    if (ucPan.deleDeleteTaskPanel != null)
                                    {
                                        ucPan.deleDeleteTaskPanel(ucPan);
                                    }

                                    // Files and folders are removed under the same rules as in the
                                    // finished branch: LocalFile for uploads, and RemoteFile as a
                                    // file or a recursive folder for downloads.
                                    if (deleteFile)
                                    {
                                        //上传
                                        if (ucPan.UcTaskInfo.UploadOrDownload)
                                        {
                                            if (File.Exists(ucPan.UcTaskInfo.LocalFile))
                                            {
                                                try
                                                {
                                                    File.Delete(ucPan.UcTaskInfo.LocalFile);
                                                }
                                                catch (Exception ex)
                                                {
                                                    ElneTor.Utils.InfoLog.write("删除任务时删除文件异常：" + ex.Message, true);
                                                }
                                            }
                                        }
                                        else //下载
                                        {
                                            if (String.IsNullOrEmpty(ucPan.UcTaskInfo.TaskUniqueId))//通用文件
                                            {
                                                //删除文件
                                                if (File.Exists(ucPan.UcTaskInfo.RemoteFile))
                                                {
                                                    try
                                                    {
                                                        File.Delete(ucPan.UcTaskInfo.RemoteFile);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ElneTor.Utils.InfoLog.write("删除任务时删除文件异常：" + ex.Message, true);
                                                    }
                                                }
                                            }
                                            else //原文
                                            {
                                                //删除文件夹
                                                if (Directory.Exists(ucPan.UcTaskInfo.RemoteFile))
                                                {
                                                    try
                                                    {
                                                        Directory.Delete(ucPan.UcTaskInfo.RemoteFile, true);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ElneTor.Utils.InfoLog.write("删除任务时删除文件异常：" + ex.Message, true);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The SFTP helper is closed only after the delegate has run.
                                    // Close errors are ignored.
                                    try
                                    {
                                        if (ucPan.SftpUpload && ucPan.helper != null)
                                        {
                                            ucPan.helper.Close();
                                            ucPan.helper = null;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                else
                                {
                                    if (ucPan.Visible)
                                    {
                                        count++;
                                    }
                                }
                            }
                        }
                    }
                    else //删除checked的
                    {
                        // With defaultClear false only panels the user has selected are deleted,
                        // still split by whether their task is finished.
                        if (finished)
                        {
                            #region 完成的
                            // The count is read fresh here. In this branch nothing has been
                            // removed yet, so it equals nTotalCount.
                            int totalNum = panelLayout.Controls.Count;
                            for (int i = totalNum; i > 0; i--)
                            {
                                var ucPan = panelLayout.Controls[i - 1] as UcTaskPanel;
                                // A control that is not a UcTaskPanel becomes null through the as
                                // cast and is passed over, so other controls in the panel do not
                                // stop the loop.
                                if (ucPan != null)
                                {
                                    //相应的ucPan项，若在控件中选中了，就删除
                                    if (ucPan.Selected && ucPan.UcTaskInfo.StatusId == HelperConfig.FinishedStatusId)
                                    {
                                        // A selected finished panel goes through the same steps as
                                        // in the default branch: status saved, removed from layout
                                        // and TaskPanels, timer stopped, files removed, SFTP
                                        // helper closed, then disposed.
                                        ucPan.UcTaskInfo.StatusId = HelperConfig.TaskDeletedStatusId;
                                        UpdateTaskInfo(ucPan.UcTaskInfo);

                                        panelLayout.Controls.RemoveAt(i - 1);
                                        TaskPanels.Remove(ucPan);
                                        if (ucPan.timerShowUpdate != null)
                                        {
                                            ucPan.timerShowUpdate.Enabled = false;
                                        }

                                        if (deleteFile)
                                        {
                                            //上传
                                            if (ucPan.UcTaskInfo.UploadOrDownload)
                                            {
                                                if (File.Exists(ucPan.UcTaskInfo.LocalFile))
                                                {
                                                    try
                                                    {
                                                        File.Delete(ucPan.UcTaskInfo.LocalFile);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ElneTor.Utils.InfoLog.write("删除任务时删除文件异常：" + ex.Message, true);
                                                    }
                                                }
                                            }
                                            else //下载
                                            {
                                                if (String.IsNullOrEmpty(ucPan.UcTaskInfo.TaskUniqueId))//通用文件
                                                {
                                                    //删除文件
                                                    if (File.Exists(ucPan.UcTaskInfo.RemoteFile))
                                                    {
                                                        try
                                                        {
                                                            File.Delete(ucPan.UcTaskInfo.RemoteFile);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ElneTor.Utils.InfoLog.write("删除任务时删除文件异常：" + ex.Message, true);
                                                        }
                                                    }
                                                }
                                                else //原文
                                                {
                                                    //删除文件夹
                                                    if (Directory.Exists(ucPan.UcTaskInfo.RemoteFile))
                                                    {
                                                        try
                                                        {
                                                            Directory.Delete(ucPan.UcTaskInfo.RemoteFile, true);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ElneTor.Utils.InfoLog.write("删除任务时删除文件异常：" + ex.Message, true);
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        try
                                        {
                                            if (ucPan.SftpUpload && ucPan.helper != null)
                                            {
                                                ucPan.helper.Close();
                                                ucPan.helper = null;
                                            }
                                        }
                                        catch
                                        {
                                        }

                                        // Disposal happens only for finished panels. Selected
                                        // unfinished panels in the next branch stay alive and are
                                        // handed to their delegate instead.
                                        ucPan.Dispose();
                                    }
                                    else
                                    {
                                        count++;
                                    }
                                }
                            }
                            #endregion
                        }
                        else//非完成的
                        {
                            #region 非完成的
                            // Unfinished selected panels first have their timer stopped. Then the
                            // status is saved and the panel is handed to deleDeleteTaskPanel, as
                            // in the default unfinished branch.
                            int totalNum = panelLayout.Controls.Count;
                            for (int i = totalNum; i > 0; i--)
                            {
                                var ucPan = panelLayout.Controls[i - 1] as UcTaskPanel;
                                if (ucPan != null)
                                {
                                    //相应的ucPan项，若在控件中选中了，就删除
                                    if (ucPan.Selected && ucPan.UcTaskInfo.StatusId != HelperConfig.FinishedStatusId)
                                    {
                                        ucPan.timerShowUpdate.Enabled = false;

                                        // The deleted status is written to storage before the
                                        // delegate is told, so the stored record changes even if
                                        // the delegate later throws.
                                        ucPan.UcTaskInfo.StatusId = HelperConfig.TaskDeletedStatusId;
                                        UpdateTaskInfo(ucPan.UcTaskInfo);

                                        #region 删除线程
                                        ucPan.UcTaskInfo.Queueing = false;
                                        if (ucPan.deleDeleteTaskPanel != null)
                                        {
                                            ucPan.deleDeleteTaskPanel(ucPan);
                                        }
                                        #endregion

                                        // The file rules match every other branch. An upload's
                                        // LocalFile, or a download's RemoteFile file or folder, is
                                        // deleted only when deleteFile is true.
                                        if (deleteFile)
                                        {
                                            //上传
                                            if (ucPan.UcTaskInfo.UploadOrDownload)
                                            {
                                                if (File.Exists(ucPan.UcTaskInfo.LocalFile))
                                                {
                                                    try
                                                    {
                                                        File.Delete(ucPan.UcTaskInfo.LocalFile);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ElneTor.Utils.InfoLog.write("删除任务时删除文件异常：" + ex.Message, true);
                                                    }
                                                }
                                            }
                                            else //下载
                                            {
                                                if (String.IsNullOrEmpty(ucPan.UcTaskInfo.TaskUniqueId))//通用文件
                                                {
                                                    //删除文件
                                                    if (File.Exists(ucPan.UcTaskInfo.RemoteFile))
                                                    {
                                                        try
                                                        {
                                                            File.Delete(ucPan.UcTaskInfo.RemoteFile);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ElneTor.Utils.InfoLog.write("删除任务时删除文件异常：" + ex.Message, true);
                                                        }
                                                    }
                                                }
                                                else //原文
                                                {
                                                    //删除文件夹
                                                    if (Directory.Exists(ucPan.UcTaskInfo.RemoteFile))
                                                    {
                                                        try
                                                        {
                                                            Directory.Delete(ucPan.UcTaskInfo.RemoteFile, true);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ElneTor.Utils.InfoLog.write("删除任务时删除文件异常：" + ex.Message, true);
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        try
                                        {
                                            if (ucPan.SftpUpload && ucPan.helper != null)
                                            {
                                                ucPan.helper.Close();
                                                ucPan.helper = null;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else
                                    {
                                        count++;
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                }
            }

            // The tab is rebuilt by mapping the panel's designer name to tab index 0 to 3. select
            // true keeps the Selected flags of the panels that remain; for example,
            // flowLayoutPanel3 refreshes tab 2, the upload records. A panel with any other name
            // has its tasks deleted but is not rebuilt.
            switch (panelLayout.Name)
            {
                case "flowLayoutPanel1":
                    UpdateTabLayoutPanel(panelLayout, 0, true);
                    break;
                case "flowLayoutPanel2":
                    UpdateTabLayoutPanel(panelLayout, 1, true);
                    break;
                case "flowLayoutPanel3":
                    UpdateTabLayoutPanel(panelLayout, 2, true);
                    break;
                case "flowLayoutPanel4":
                    UpdateTabLayoutPanel(panelLayout, 3, true);
                    break;
                default:
                    break;
            }
        }



        #endregion


        #region 右键菜单栏

        private void 设置ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the settings dialog modally with the current Config and database path. Only
            // when the dialog reports Configed are its values copied back; cancelling leaves
            // everything unchanged.
            UDConfigForm ud = new UDConfigForm(Config,DbPath);
            ud.ShowDialog();
            if (ud.Configed)//刷新配置
            {
                // Convert.ToInt32 turns the dialog's limits into the integer concurrency counts
                // stored on Config.
                Config.MaxDownloadConcurrency = Convert.ToInt32(ud.MaxDownload);
                Config.MaxUploadConcurrency = Convert.ToInt32(ud.MaxUpload);
                Config.DownloadFileSavePath = ud.DownSavePath;
                Config.NeverConfirm = ud.NeverConfirm;
                Config.ExitOrMinisize = ud.ExitOrMinisize;

                // The download and upload work-item groups take the new limits at once, without
                // restarting tasks already running.
                _groupItemsDealDownloadTask.Concurrency = Config.MaxDownloadConcurrency;
                _groupItemsDealUploadTask.Concurrency = Config.MaxUploadConcurrency;
                // The pool is sized to hold both groups plus two extra threads. With 3 downloads
                // and 2 uploads, MaxThreads becomes 3 + 2 + 2 = 7.
                _smartThreadPool.MaxThreads = _groupItemsDealDownloadTask.Concurrency + _groupItemsDealUploadTask.Concurrency + 2;
            }
        }


        private void contextMenuStrip1_MouseLeave(object sender, EventArgs e)
        {
            // Hides the tray menu as soon as the mouse leaves it, instead of waiting for a click
            // elsewhere.
            contextMenuStrip1.Visible = false;
        }

        #region 右键菜单中的选中项

        //显示窗口
        private void 显示窗口SToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Restores the window from the tray. It shows and un-minimises the form, hides the
            // tray icon and brings the form to the front. It then records that the window is
            // showing and re-enables the refresh timers of visible panels on the selected tab.
            this.Show();
            this.WindowState = FormWindowState.Normal;
            notifyIcon1.Visible = false;
            Activate();
            WindowsStateShowing = true;
            UpdatePanelShow();
        }

        //退出程序
        private void 退出EToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The flag is set before Close so that it is already true when the form's closing
            // events run inside Close.
            ExitOnContextMenu = true;
            this.Close();
        }

        //只显示未完成任务
        private void 未完成任务ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Each tab-switch handler first shows the window. The UpdatePanelShow call inside it
            // acts on the tab that was selected before the index changes below.
            显示窗口SToolStripMenuItem_Click(sender, e);
            // Tabs are laid out as 0 uploading, 1 downloading, 2 upload records and 3 download
            // records. index % 2 keeps the upload or download side and moves to the unfinished
            // tab: 3 gives 1 and 2 gives 0, while 0 and 1 stay put.
            tabControl1.SelectedIndex = tabControl1.SelectedIndex % 2;
        }

        //只显示已完成任务
        private void 已完成任务ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            显示窗口SToolStripMenuItem_Click(sender, e);
            // Adding 2 to index % 2 moves to the record tab on the same side. Tab 1 gives 3 and
            // tab 0 gives 2, while a record tab stays where it is.
            tabControl1.SelectedIndex = tabControl1.SelectedIndex % 2 + 2;
        }

        //上传任务
        private void 上传任务ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            显示窗口SToolStripMenuItem_Click(sender, e);
            // Integer division followed by doubling keeps the finished-or-not row and picks its
            // upload tab, the even index. Tab 3 gives 2 and tab 1 gives 0.
            tabControl1.SelectedIndex = tabControl1.SelectedIndex / 2 * 2;
        }

        //下载任务
        private void 下载任务ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            显示窗口SToolStripMenuItem_Click(sender, e);
            // Adding 1 picks the download tab of the same row. Tab 0 gives 1 and tab 2 gives 3.
            tabControl1.SelectedIndex = tabControl1.SelectedIndex / 2 * 2 + 1;
        }

        #endregion

        #endregion

        #region 页面调整
        public bool UpdatePanelShow()
        {
            // Re-enables timerShowUpdate on every visible panel of the selected tab and returns
            // true. An index outside 0 to 3 touches nothing and still returns true. Any exception
            // is logged and makes it return false; timers enabled before the failure stay on.
            bool bRet = true;
            try
            {
                FlowLayoutPanel flowLayout = null;
                switch (tabControl1.SelectedIndex)
                {
                    case 0: flowLayout = this.flowLayoutPanel1; break;
                    case 1: flowLayout = this.flowLayoutPanel2; break;
                    case 2: flowLayout = this.flowLayoutPanel3; break;
                    case 3: flowLayout = this.flowLayoutPanel4; break;
                    default: break;
                }
                if (flowLayout != null)
                {
                    // The foreach casts each control to UcTaskPanel, so a control of another type
                    // throws here and is caught below. Hidden panels and panels without a timer
                    // keep their current timer state.
                    foreach (UcTaskPanel ucPanel in flowLayout.Controls)
                    {
                        if (ucPanel.Visible && ucPanel.timerShowUpdate != null)
                        {
                            ucPanel.timerShowUpdate.Enabled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                bRet = false;
                ElneTor.Utils.InfoLog.write("更新taskpanel的定时器异常: " + ex.Message, true);
            }
            return bRet;
        }
        public void UpdateTabLayoutPanel(FlowLayoutPanel panel, int nTabIndex, Boolean select = false)
        {
            // All four tab indexes take the same path: toolStripLabel1 is hidden, then the panel
            // is rebuilt from the whole TaskPanels list with reverse true. Any other index does
            // nothing and leaves the label as it was. The rebuild may show the label again for
            // record tabs.
            switch (nTabIndex)
            {
                case 0:
                    {
                        this.toolStripLabel1.Visible = false;
                        this.ProcUpdateTabLayoutPanel(panel, this.TaskPanels, nTabIndex, true, select);
                        break;
                    }
                case 1:
                    {
                        this.toolStripLabel1.Visible = false;
                        this.ProcUpdateTabLayoutPanel(panel, this.TaskPanels, nTabIndex, true, select);
                        break;
                    }
                case 2:
                    {
                        this.toolStripLabel1.Visible = false;
                        this.ProcUpdateTabLayoutPanel(panel, this.TaskPanels, nTabIndex, true, select);
                        break;
                    }
                case 3:
                    {
                        this.toolStripLabel1.Visible = false;
                        this.ProcUpdateTabLayoutPanel(panel, this.TaskPanels, nTabIndex, true, select);
                        break;
                    }

            }

        }

        /// <summary>
        /// 更新UcTaskPanel
        /// </summary>
        /// <param name="panel">panel</param>
        /// <param name="ucpanels">ucTaskPanel集</param>
        /// <param name="nTabIndex">tab页（0：正在上传，1：正在下载，2：上传记录，3：下载记录）</param>
        /// <param name="reverse">按照完成时间排序时,两种倒序的为True,否则为False</param>
        private void ProcUpdateTabLayoutPanel(FlowLayoutPanel panel, List<UcTaskPanel> ucpanels, int nTabIndex, bool reverse = true, bool select = false)
        {
            // A null panel or list returns before anything changes, including the tab title and
            // background.
            if (panel == null || ucpanels == null)
            {
                return;
            }
            // The height is taken before the panel is emptied. It is compared later with the
            // summed height of the matching task panels to choose the panel width for the
            // scrolling or non-scrolling case.
            int panelHeight = panel.Height;
            int TotalHeight = 0;
            int nIndex = 0;
            // Every control is taken out and only matching panels are put back, so the tab
            // reflects the current TaskPanels list. Clear removes controls without disposing them,
            // so the same panel objects can be re-added. The selection references are reset so
            // they do not point at a panel from the old contents.
            panel.Controls.Clear();
            CurrentSelectedPanel = null;
            CurrentSelectedMouseEventArgs = null;
            // Layout is suspended while panels are added one by one, then resumed with a forced
            // layout at the end.
            panel.SuspendLayout();

            // Each tab takes one kind of task: 0 unfinished uploads, 1 unfinished downloads, 2
            // finished uploads and 3 finished downloads. UploadOrDownload true marks an upload, as
            // in ClearFlowPanel.
            switch (nTabIndex)
            {
                case 0:
                    {
                        //计算全部面板高度
                        foreach (UcTaskPanel ucp in ucpanels)
                        {
                            if (ucp.UcTaskInfo.StatusId != HelperConfig.FinishedStatusId && ucp.UcTaskInfo.UploadOrDownload)
                            {
                                // Each matching panel counts its height plus 2 pixels. Three
                                // 100-pixel panels sum to 306.
                                TotalHeight += ucp.Height + 2;
                            }
                        }
                        //判断当前面板高度能否容下全部任务
                        if (panelHeight < TotalHeight)
                        {
                            //滚动
                            foreach (UcTaskPanel ucp in ucpanels)
                            {
                                if (ucp.UcTaskInfo.StatusId != HelperConfig.FinishedStatusId && ucp.UcTaskInfo.UploadOrDownload)
                                {
                                    ucp.Width = panel.Width - 25;
                                    // SetPanelIndex gets consecutive positions from 0 in the order
                                    // the panels are added to this tab.
                                    ucp.SetPanelIndex(nIndex++);
                                    // Unless the caller asks to keep the selection, every re-added
                                    // panel is unselected.
                                    if (!select)
                                    {
                                        ucp.Selected = false;
                                    }
                                    panel.Controls.Add(ucp);
                                }
                            }
                        }
                        else if (TotalHeight != 0)
                        {
                            //不滚动
                            foreach (UcTaskPanel ucp in ucpanels)
                            {
                                if (ucp.UcTaskInfo.StatusId != HelperConfig.FinishedStatusId && ucp.UcTaskInfo.UploadOrDownload)
                                {
                                    ucp.SetPanelIndex(nIndex++);
                                    // Without a scroll bar the panels take the panel width minus
                                    // 8.
                                    ucp.Width = panel.Width - 8;
                                    if (!select)
                                    {
                                        ucp.Selected = false;
                                    }
                                    panel.Controls.Add(ucp);
                                }
                            }
                        }
                    }
                    break;
                case 1:
                    {
                        //计算全部面板高度
                        foreach (UcTaskPanel ucp in ucpanels)
                        {
                            // The downloading tab repeats the same steps for unfinished tasks
                            // whose UploadOrDownload is false.
                            if (ucp.UcTaskInfo.StatusId != HelperConfig.FinishedStatusId && !ucp.UcTaskInfo.UploadOrDownload)
                            {
                                TotalHeight += ucp.Height + 2;
                            }
                        }
                        //判断当前面板高度能否容下全部任务
                        if (panelHeight < TotalHeight)
                        {
                            //滚动
                            foreach (UcTaskPanel ucp in ucpanels)
                            {
                                if (ucp.UcTaskInfo.StatusId != HelperConfig.FinishedStatusId && !ucp.UcTaskInfo.UploadOrDownload)
                                {
                                    ucp.SetPanelIndex(nIndex++);
                                    ucp.Width = panel.Width - 25;
                                    if (!select)
                                    {
                                        ucp.Selected = false;
                                    }
                                    panel.Controls.Add(ucp);
                                }
                            }
                        }
                        else if (TotalHeight != 0)
                        {
                            //不滚动
                            foreach (UcTaskPanel ucp in ucpanels)
                            {
                                if (ucp.UcTaskInfo.StatusId != HelperConfig.FinishedStatusId && !ucp.UcTaskInfo.UploadOrDownload)
                                {
                                    ucp.SetPanelIndex(nIndex++);
                                    ucp.Width = panel.Width - 8;
                                    if (!select)
                                    {
                                        ucp.Selected = false;
                                    }
                                    panel.Controls.Add(ucp);
                                }
                            }
                        }
                    }
                    break;
                // Record tabs also honour reverse. True walks the list from its last element to
                // its first, false from first to last, so the shown order is the list order or its
                // reverse. The height sum does not depend on the direction.
                case 2:
                    //ucpanels是List<T>，已完成的按照完成时间CompleteDateTime倒序排列
                    int TotalNum = ucpanels.Count;
                    //计算全部面板高度
                    for (int i = TotalNum; i > 0; i--)
                    {
                        UcTaskPanel ucp = ucpanels[i - 1];
                        if (ucp.UcTaskInfo.StatusId == HelperConfig.FinishedStatusId && ucp.UcTaskInfo.UploadOrDownload)
                        {
                            TotalHeight += ucp.Height + 2;
                        }
                    }
                    //判断当前面板高度能否容下全部任务
                    if (TotalHeight > panelHeight)
                    {
                        // With reverse true and a list A, B, C of matching panels, the tab shows
                        // C, B, A with panel indexes 0, 1, 2.
                        if (reverse)
                        {
                            for (int i = TotalNum; i > 0; i--)
                            {
                                UcTaskPanel ucp = ucpanels[i - 1];
                                if (ucp.UcTaskInfo.StatusId == HelperConfig.FinishedStatusId && ucp.UcTaskInfo.UploadOrDownload)
                                {
                                    ucp.SetPanelIndex(nIndex++);
                                    ucp.Width = panel.Width - 25;
                                    if (!select)
                                    {
                                        ucp.Selected = false;
                                    }
                                    panel.Controls.Add(ucp);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < TotalNum; i++)
                            {
                                UcTaskPanel ucp = ucpanels[i];
                                if (ucp.UcTaskInfo.StatusId == HelperConfig.FinishedStatusId && ucp.UcTaskInfo.UploadOrDownload)
                                {
                                    ucp.SetPanelIndex(nIndex++);
                                    ucp.Width = panel.Width - 25;
                                    if (!select)
                                    {
                                        ucp.Selected = false;
                                    }
                                    panel.Controls.Add(ucp);
                                }
                            }
                        }
                    }
                    else if (TotalHeight != 0)
                    {
                        //不滚动
                        if (reverse)
                        {
                            for (int i = TotalNum; i > 0; i--)
                            {
                                UcTaskPanel ucp = ucpanels[i - 1];
                                if (ucp.UcTaskInfo.StatusId == HelperConfig.FinishedStatusId && ucp.UcTaskInfo.UploadOrDownload)
                                {
                                    ucp.SetPanelIndex(nIndex++);
                                    ucp.Width = panel.Width - 8;
                                    if (!select)
                                    {
                                        ucp.Selected = false;
                                    }
                                    panel.Controls.Add(ucp);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < TotalNum; i++)
                            {
                                UcTaskPanel ucp = ucpanels[i];
                                if (ucp.UcTaskInfo.StatusId == HelperConfig.FinishedStatusId && ucp.UcTaskInfo.UploadOrDownload)
                                {
                                    ucp.SetPanelIndex(nIndex++);
                                    ucp.Width = panel.Width - 8;
                                    if (!select)
                                    {
                                        ucp.Selected = false;
                                    }
                                    panel.Controls.Add(ucp);
                                }
                            }
                        }
                    }
                    break;
                // Download records repeat the upload-record steps with UploadOrDownload false.
                // TotalNum is only assigned here because it was declared in the case above, and
                // all switch sections share one scope.
                case 3:
                    //ucpanels是List<T>，已完成的按照完成时间CompleteDateTime倒序排列
                    TotalNum = ucpanels.Count;
                    //计算全部面板高度
                    for (int i = TotalNum; i > 0; i--)
                    {
                        UcTaskPanel ucp = ucpanels[i - 1];
                        if (ucp.UcTaskInfo.StatusId == HelperConfig.FinishedStatusId && !ucp.UcTaskInfo.UploadOrDownload)
                        {
                            TotalHeight += ucp.Height + 2;
                        }
                    }
                    //判断当前面板高度能否容下全部任务
                    if (TotalHeight > panelHeight)
                    {
                        if (reverse)
                        {
                            for (int i = TotalNum; i > 0; i--)
                            {
                                UcTaskPanel ucp = ucpanels[i - 1];
                                if (ucp.UcTaskInfo.StatusId == HelperConfig.FinishedStatusId && !ucp.UcTaskInfo.UploadOrDownload)
                                {
                                    ucp.SetPanelIndex(nIndex++);
                                    ucp.Width = panel.Width - 25;
                                    if (!select)
                                    {
                                        ucp.Selected = false;
                                    }
                                    panel.Controls.Add(ucp);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < TotalNum; i++)
                            {
                                UcTaskPanel ucp = ucpanels[i];
                                if (ucp.UcTaskInfo.StatusId == HelperConfig.FinishedStatusId && !ucp.UcTaskInfo.UploadOrDownload)
                                {
                                    ucp.SetPanelIndex(nIndex++);
                                    ucp.Width = panel.Width - 25;
                                    if (!select)
                                    {
                                        ucp.Selected = false;
                                    }
                                    panel.Controls.Add(ucp);
                                }
                            }
                        }
                    }
                    else if (TotalHeight != 0)
                    {
                        if (reverse)
                        {
                            for (int i = TotalNum; i > 0; i--)
                            {
                                UcTaskPanel ucp = ucpanels[i - 1];
                                if (ucp.UcTaskInfo.StatusId == HelperConfig.FinishedStatusId && !ucp.UcTaskInfo.UploadOrDownload)
                                {
                                    ucp.SetPanelIndex(nIndex++);
                                    ucp.Width = panel.Width - 8;
                                    if (!select)
                                    {
                                        ucp.Selected = false;
                                    }
                                    panel.Controls.Add(ucp);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < TotalNum; i++)
                            {
                                UcTaskPanel ucp = ucpanels[i];
                                if (ucp.UcTaskInfo.StatusId == HelperConfig.FinishedStatusId && !ucp.UcTaskInfo.UploadOrDownload)
                                {
                                    ucp.SetPanelIndex(nIndex++);
                                    ucp.Width = panel.Width - 8;
                                    if (!select)
                                    {
                                        ucp.Selected = false;
                                    }
                                    panel.Controls.Add(ucp);
                                }
                            }
                        }
                    }
                    break;
            }

            // A zero sum means the tab is empty, so its title drops the count and a placeholder
            // background image is shown. A nTabIndex outside 0 to 3 also ends here, since it
            // matches no panels, and only the label check below can apply.
            if (TotalHeight == 0)
            {//添加背景图
                try
                {
                    switch (nTabIndex)
                    {
                        case 0:
                            this.tabPage1.Text = "正在上传";
                            panel.BackgroundImage = Resources.background_uploading;
                            break;
                        case 1:
                            this.tabPage2.Text = "正在下载";
                            panel.BackgroundImage = Resources.background_downloading;
                            break;
                        case 2:
                            this.tabPage3.Text = "上传记录";
                            panel.BackgroundImage = Resources.background_uploaded;
                            break;
                        case 3:
                            this.tabPage4.Text = "下载记录";
                            panel.BackgroundImage = Resources.background_downloaded;
                            break;
                        default:
                            break;
                    }

                    // toolStripLabel1 is hidden only when this tab and the selected tab are both
                    // record tabs (index 2 or 3). For an unfinished tab the label is left as it
                    // is.
                    if (nTabIndex > 1 && this.tabControl1.SelectedIndex > 1)//以上传下载记录为当前显示
                    {
                        this.toolStripLabel1.Visible = false;
                    }
                }
                catch (Exception ex)
                {
                    // A failure while setting the title or image is only logged; layout is still
                    // resumed below.
                    ElneTor.Utils.InfoLog.write("设置背景图失败:" + ex.Message, true);
                }


            }
            else
            {//清除背景图
                // Each panel now in the tab invokes its DeleUpdateUcTaskPanel delegate once, after
                // all panels have been placed.
                foreach (UcTaskPanel item in panel.Controls)
                {
                    item.DeleUpdateUcTaskPanel();
                }

                //在这里更新面板上任务件数
                switch (nTabIndex)
                {
                    case 0:
                        this.tabPage1.Text = string.Format("正在上传({0})", panel.Controls.Count);
                        break;
                    case 1:
                        this.tabPage2.Text = string.Format("正在下载({0})", panel.Controls.Count);
                        break;
                    case 2:
                        this.tabPage3.Text = string.Format("上传记录({0})", panel.Controls.Count);
                        break;
                    case 3:
                        this.tabPage4.Text = string.Format("下载记录({0})", panel.Controls.Count);
                        break;
                    default:
                        break;
                }
                // Refresh repaints the tab strip so the new title with its count appears at once.
                this.tabControl1.Refresh();

                try
                {
                    // Removes any placeholder image left from an earlier empty state of this tab.
                    panel.BackgroundImage = null;


                    // The label is shown only when the rebuilt tab and the selected tab are both
                    // record tabs. Otherwise it keeps its current state, which is hidden when
                    // called through UpdateTabLayoutPanel.
                    if (nTabIndex > 1 && this.tabControl1.SelectedIndex > 1)//以上传下载记录为当前显示
                    {
                        this.toolStripLabel1.Visible = true;
                    }
                }
                catch (Exception ex)
                {
                    ElneTor.Utils.InfoLog.write("设置背景图失败:" + ex.Message, true);
                }
            }
            // ResumeLayout(true) lays out all panels added above in one pass.
            panel.ResumeLayout(true);
        }
        #endregion

        #region 格式化字符串
        /// <summary>
        /// 格式化传过来的任务
        /// </summary>
        /// <param name="taskStringEx"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public string FormatTaskReturnInfo(TaskStringEx taskStringEx, ref string errMsg)
        {
            // Builds JSON members as text: url, a paramJson object, a cookieJson object, type and,
            // for type 2 only, obj_id_int. The result has no outer braces and ends with a comma.
            // Values are inserted exactly as string.Format prints them, so a null value prints as
            // nothing and gives "".
            string sRet = String.Empty;
            try
            {
                sRet += string.Format("\"url\":\"{0}\",", taskStringEx.Url);
                sRet += "\"paramJson\":{";
                // Type 1 gets the media and sharing field set. Types 2 and 3 and any other value,
                // including null, fall to the default set that starts with wkds_id and scheme_id.
                switch (taskStringEx.Type)
                {
                    case "2":
                    case "3":
                    default:
                        {
                            sRet += string.Format("\"wkds_id\":\"{0}\",", taskStringEx.ParamJsonEx.WkdsId);
                            sRet += string.Format("\"scheme_id\":\"{0}\",", taskStringEx.ParamJsonEx.SchemeId);
                            sRet += string.Format("\"structure_id\":\"{0}\",", taskStringEx.ParamJsonEx.StructureId);
                            sRet += string.Format("\"parent_structure_name\":\"{0}\",", taskStringEx.ParamJsonEx.ParentStructureName);
                            sRet += string.Format("\"paper_source\":\"{0}\",", taskStringEx.ParamJsonEx.PaperSource);
                            sRet += string.Format("\"uploadto_type\":\"{0}\",", taskStringEx.ParamJsonEx.UploadtoType);
                            sRet += string.Format("\"wk_url\":\"{0}\",", taskStringEx.ParamJsonEx.WkUrl);
                            break;
                        }
                    case "1":
                        {
                            sRet += string.Format("\"media_type\":\"{0}\",", taskStringEx.ParamJsonEx.MediaType);
                            sRet += string.Format("\"structure_ids\":\"{0}\",", taskStringEx.ParamJsonEx.StructureIds);
                            sRet += string.Format("\"scheme_id\":\"{0}\",", taskStringEx.ParamJsonEx.SchemeId);
                            sRet += string.Format("\"subject_id\":\"{0}\",", taskStringEx.ParamJsonEx.subjectId);
                            sRet += string.Format("\"share_type\":\"{0}\",", taskStringEx.ParamJsonEx.ShareType);
                            sRet += string.Format("\"share_ids\":\"{0}\",", taskStringEx.ParamJsonEx.ShareIds);
                            sRet += string.Format("\"checkboxids\":\"{0}\",", taskStringEx.ParamJsonEx.CheckboxIds);
                            sRet += string.Format("\"res_type\":\"{0}\",", taskStringEx.ParamJsonEx.ResType);
                            sRet += string.Format("\"bk_type\":\"{0}\",", taskStringEx.ParamJsonEx.BkType);
                            sRet += string.Format("\"bk_type_name\":\"{0}\",", taskStringEx.ParamJsonEx.BkTypeName);
                            sRet += string.Format("\"group_id\":\"{0}\",", taskStringEx.ParamJsonEx.GroupId);
                            sRet += string.Format("\"person_id\":\"{0}\",", taskStringEx.ParamJsonEx.PersonId);
                            sRet += string.Format("\"m3u8_status\":\"{0}\",", taskStringEx.ParamJsonEx.M3u8Status);
                            sRet += string.Format("\"pub_type\":\"{0}\",", taskStringEx.ParamJsonEx.PubType);
                            sRet += string.Format("\"obj_type\":\"{0}\",", taskStringEx.ParamJsonEx.ObjType);
                            sRet += string.Format("\"pub_target\":\"{0}\",", taskStringEx.ParamJsonEx.PubTarget);

                            break;
                        }

                }
                // Every field line ends in a comma, so the last one is cut before the brace closes
                // the object. "wk_url":"x", becomes "wk_url":"x" followed by },.
                if (sRet.EndsWith(","))
                {
                    sRet = sRet.Substring(0, sRet.Length - 1);
                }
                sRet += "},";
                // The cookie object takes person_name, person_id, identity_id and token from
                // taskStringEx.Cookie. It is trimmed and closed the same way as paramJson.
                sRet += "\"cookieJson\":{";
                sRet += string.Format("\"person_name\":\"{0}\",", taskStringEx.Cookie.PersonName);
                sRet += string.Format("\"person_id\":\"{0}\",", taskStringEx.Cookie.PersonId);
                sRet += string.Format("\"identity_id\":\"{0}\",", taskStringEx.Cookie.IdentityId);
                sRet += string.Format("\"token\":\"{0}\",", taskStringEx.Cookie.Token);
                if (sRet.EndsWith(","))
                {
                    sRet = sRet.Substring(0, sRet.Length - 1);
                }
                sRet += "},";
                // type is always written and keeps its trailing comma. With type 2 and ObjIdInt 7
                // the text therefore ends "type":"2","obj_id_int":"7",.
                sRet += "\"type\":\"" + taskStringEx.Type + "\",";
                if (taskStringEx.Type == "2")
                {
                    sRet += "\"obj_id_int\":\"" + taskStringEx.ObjIdInt + "\",";
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a null ParamJsonEx or Cookie, discards the partial text.
                // The caller gets an empty string and the error is logged.
                sRet = string.Empty;
                InfoLog.write("格式化返回服务器参数字符串异常：" + ex.Message, true);
            }
            return sRet;
        }

        public string FormatFileFilter(List<Filter> filters)
        {
            // A null list gives an empty string without logging. An empty list also ends with an
            // empty string, because nothing is appended.
            if (filters == null)
            {
                return string.Empty;
            }
            // The result is a comma-separated sequence of description(ext)|*.ext pairs, one pair
            // per extension, so one filter with several extensions yields several pairs.
            String sRet = string.Empty;

            String fileFilterValue = string.Empty;
            string[] fileFilterValues = null;
            try
            {
                foreach (var item in filters)
                {
                    // Filters missing either a description or a content string are skipped
                    // entirely and add nothing.
                    if (!String.IsNullOrEmpty(item.FilterContent) && !String.IsNullOrEmpty(item.FilterDisc))
                    {
                        // Content is split on commas without trimming, so an entry such as "
                        // *.avi" keeps its leading space and does not start with *.
                        fileFilterValues = item.FilterContent.Split(',');
                        foreach (var filter in fileFilterValues)
                        {
                            // A leading *. is stripped so patterns and bare extensions give the
                            // same result. Description Video with content *.mp4,avi yields
                            // Video(mp4)|*.mp4,Video(avi)|*.avi.
                            fileFilterValue = filter.StartsWith("*.") ? filter.Substring(2) : filter;
                            sRet += item.FilterDisc;
                            sRet += "(";
                            sRet += fileFilterValue;
                            sRet += ")|";
                            sRet += "*." + fileFilterValue + ",";
                        }
                    }
                }
                // Only the final comma is cut; the commas between pairs stay.
                if (sRet.EndsWith(","))
                {
                    sRet = sRet.Substring(0, sRet.Length - 1);
                }
            }
            catch (Exception ex)
            {
                // An exception, such as a null entry in the list, is logged, and the whole result
                // becomes empty rather than partial.
                ElneTor.Utils.InfoLog.write("格式化文件格式过滤器异常: " + ex.Message, true);
                sRet = string.Empty;
            }
            return sRet;
        }
        #endregion

    }
}
