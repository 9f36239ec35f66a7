/*
 * Drives the helper's management features through HelperHost: record tabs and their deletion, the
 * settings dialog, hiding to the tray and the tray menu, and pausing, resuming and deleting
 * running downloads. Each test starts a host on a folder of its own and calls private handlers by
 * name on the UI thread. Any dialog a handler opens is answered by an Answer task started before
 * the call, because Call waits on the UI thread until the handler returns. Results are checked in
 * the UI, such as tab captions and panel lists, and again after a second host reopens the same
 * folder's database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Amib.Threading;
using ElneTor.Entities;
using ElneTor.Views;
using Xunit;

namespace ElneTor.Tests
{
    public class ManageTests
    {
        /// <summary>
        /// Writes a finished task straight into the database, for use in beforeStart so that Start
        /// loads it as a record. For an upload the given path is LocalFile and RemoteFile is a URL;
        /// for a download the roles swap. UDCount equal to UDTotal (3 of 3) goes with the finished
        /// status.
        /// </summary>
        private static TaskInfo Seed(HelperForm form, bool upload, string file)
        {
            TaskInfo task = new TaskInfo
            {
                UploadOrDownload = upload,
                TaskFileName = Path.GetFileName(file),
                RemoteFile = upload ? "http://bkt.oss.localtest/down/Material/ab/ab1.txt" : file,
                LocalFile = upload ? file : "http://127.0.0.1:1/files/x",
                StatusId = HelperConfig.FinishedStatusId,
                UDCount = 3,
                UDTotal = 3,
            };
            string err = string.Empty;
            // SyncTaskInfo takes a connection string, hence the prefix, while QueryRepeatedTask
            // below takes the bare path; err becomes the assertion message on failure.
            Assert.True(form.SyncTaskInfo("Data Source=" + form.DbPath, ref task, ref err), err);
            return task;
        }

        /// <summary>
        /// Runs the query and returns the status of the matched task, or -1 when nothing matched,
        /// so a missing row can be told apart from any status.
        /// </summary>
        private static int StatusInDb(HelperForm form, string sql)
        {
            TaskInfo found = null;
            string err = string.Empty;
            Assert.True(form.QueryRepeatedTask(form.DbPath, sql, ref found, ref err), err);
            return found == null ? -1 : found.StatusId;
        }

        [Fact]
        public void RecordTabsShowCountsAndDeleteSelectedOrAllRecords()
        {
            string dir = HelperHost.NewDir();
            string last = Path.Combine(dir, "last.txt");
            string gone = Path.Combine(dir, "gone.txt");
            File.WriteAllText(last, "abc");
            File.WriteAllText(gone, "abc");
            using (HelperHost host = new HelperHost(dir, beforeStart: form =>
            {
                // Two downloads whose files exist and one upload whose file is never created.
                Seed(form, false, last);
                Seed(form, false, gone);
                Seed(form, true, Path.Combine(dir, "up.txt"));
            }))
            {
                // Each record tab's caption carries its count in parentheses: two downloads and
                // one upload here.
                Assert.Equal("下载记录(2)", host.Ui(() => host.Field<TabPage>("tabPage4").Text));
                Assert.Equal("上传记录(1)", host.Ui(() => host.Field<TabPage>("tabPage3").Text));
                Assert.NotNull(host.Ui(() => host.Field<FlowLayoutPanel>("flowLayoutPanel1").BackgroundImage));

                // select the record of gone.txt and delete it with its file
                host.Ui(() => host.Field<TabControl>("tabControl1").SelectedIndex = 3);
                // Selection goes through ProcUpdateSelectedPanelEx with a left-button event, the
                // same path a click on the panel takes.
                host.Ui(() =>
                {
                    FlowLayoutPanel records = host.Field<FlowLayoutPanel>("flowLayoutPanel4");
                    UcTaskPanel panel = records.Controls.Cast<UcTaskPanel>().First(p => p.UcTaskInfo.TaskFileName == "gone.txt");
                    host.Form.ProcUpdateSelectedPanelEx(panel, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0), false);
                });
                // Ticks cbDeleteFile so that the record's local file is removed along with it.
                Task answered = host.Answer("DsDeleteTaskForm", d =>
                {
                    HelperHost.FieldOf<CheckBox>(d, "cbDeleteFile").Checked = true;
                    HelperHost.Click(d, "确定");
                });
                host.Call("删除所选任务ToolStripMenuItem_Click", null, EventArgs.Empty);
                answered.Wait();
                Assert.Equal("下载记录(1)", host.Ui(() => host.Field<TabPage>("tabPage4").Text));
                // Only the selected record's file goes; the other download's file stays.
                Assert.False(File.Exists(gone));
                Assert.True(File.Exists(last));
                // The deleted record is still found by the join on l_TaskId, now with the deleted
                // status, so deletion marks the row rather than removing it.
                Assert.Equal(HelperConfig.TaskDeletedStatusId, StatusInDb(host.Form, "select * from T_TaskInfo join T_TaskExecuteInfo on T_TaskInfo.l_TaskId = T_TaskExecuteInfo.l_TaskId where l_TaskFileName = 'gone.txt'"));

                // clear the upload records after the yes/no question
                host.Ui(() => host.Field<TabControl>("tabControl1").SelectedIndex = 2);
                // On the upload tab, clearing asks a yes/no message box instead of
                // DsDeleteTaskForm.
                answered = host.Answer("MessageBoxForm", d => HelperHost.Click(d, "Yes"));
                host.Call("toolStripLabel1_Click", null, EventArgs.Empty);
                answered.Wait();
                // Once a tab has no records, its caption drops the count.
                Assert.Equal("上传记录", host.Ui(() => host.Field<TabPage>("tabPage3").Text));

                // clear the download records, the files too
                host.Ui(() => host.Field<TabControl>("tabControl1").SelectedIndex = 3);
                // On the download tab, clearing opens DsDeleteTaskForm with the file option shown.
                answered = host.Answer("DsDeleteTaskForm", d =>
                {
                    Assert.True(HelperHost.FieldOf<CheckBox>(d, "cbDeleteFile").Visible);
                    HelperHost.FieldOf<CheckBox>(d, "cbDeleteFile").Checked = true;
                    HelperHost.Click(d, "确定");
                });
                host.Call("toolStripLabel1_Click", null, EventArgs.Empty);
                answered.Wait();
                Assert.Equal("下载记录", host.Ui(() => host.Field<TabPage>("tabPage4").Text));
                Assert.False(File.Exists(last));
            }

            // after a restart the records stay gone
            using (HelperHost host = new HelperHost(dir))
            {
                // A new host on the same folder reopens the same database, so the cleared records
                // must not come back.
                Assert.Equal("下载记录", host.Ui(() => host.Field<TabPage>("tabPage4").Text));
                Assert.Equal("上传记录", host.Ui(() => host.Field<TabPage>("tabPage3").Text));
            }
        }

        [Fact]
        public void SettingsAreSavedAndTakeEffectButNoFolderIsRefused()
        {
            string dir = HelperHost.NewDir();
            string folder = Path.Combine(dir, "elsewhere");
            Directory.CreateDirectory(folder);
            using (HelperHost host = new HelperHost(dir))
            {
                // an empty save folder is refused with its message; the dialog stays open
                Task refused = host.Answer("UDConfigForm", d =>
                {
                    // An empty save folder is the case the dialog must refuse.
                    HelperHost.FieldOf<TextBox>(d, "tbDownloadSavePath").Text = string.Empty;
                    // Started from inside the dialog's action, which runs on the UI thread; its
                    // own polling thread finds the message box while the click below is still
                    // inside its handler.
                    Task message = host.Answer("MessageBoxForm", m =>
                    {
                        Assert.Contains("您还没有输入下载文件保存路径", HelperHost.TextOf(m));
                        HelperHost.Click(m, "OK");
                    });
                    HelperHost.Click(d, "修改配置");
                    // After the refusal the dialog is still open, so it can be corrected and saved
                    // again.
                    Assert.True(d.Visible);
                    HelperHost.FieldOf<ComboBox>(d, "cbbMaxDownload").SelectedItem = "1";
                    HelperHost.FieldOf<TextBox>(d, "tbDownloadSavePath").Text = folder;
                    HelperHost.Click(d, "修改配置");
                });
                host.Call("toolStripButton1_Click", null, EventArgs.Empty);
                refused.Wait();
                // Saving updates the live config and the download work group's concurrency without
                // a restart.
                Assert.Equal(1, host.Form.Config.MaxDownloadConcurrency);
                Assert.Equal(folder, host.Form.Config.DownloadFileSavePath);
                Assert.Equal(1, host.Field<IWorkItemsGroup>("_groupItemsDealDownloadTask").Concurrency);
            }
            // The given row only repeats the default UdpPort; the defaults include no concurrency
            // row, so the saved value of 1 must come from the database.
            using (HelperHost host = new HelperHost(dir, new Dictionary<string, string> { { "UdpPort", "17911" } }))
            {
                Assert.Equal(1, host.Form.Config.MaxDownloadConcurrency);
            }
        }

        [Fact]
        public void ClosingHidesToTheTrayAndTheTrayMenuQuits()
        {
            // Not wrapped in using, because the test itself quits the helper through the tray
            // menu.
            HelperHost host = new HelperHost();
            // Without Config.ExitOrMinisize set, which Dispose sets before closing, Close only
            // hides the window and leaves the tray icon.
            host.Ui(() => host.Form.Close());
            HelperHost.WaitFor(() => !host.Ui(() => host.Form.Visible), 10, "the window to hide");
            Assert.True(host.Ui(() => host.Field<NotifyIcon>("notifyIcon1").Visible));

            // A left click on the tray icon shows the window again.
            host.Call("notifyIcon1_Click_1", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Assert.True(host.Ui(() => host.Form.Visible));

            host.Call("退出EToolStripMenuItem_Click", null, EventArgs.Empty);
            // The tray menu's quit item really closes the form, so it ends up disposed.
            HelperHost.WaitFor(() => host.Form.IsDisposed, 10, "the helper to quit");
        }

        [Fact]
        public void TrayMenuItemsShowTheWindowOnTheirTab()
        {
            HelperHost host = new HelperHost();
            TabControl tabs = host.Field<TabControl>("tabControl1");
            // tab before hiding, tray item, tab shown: 0 正在上传, 1 正在下载, 2 上传记录, 3 下载记录
            foreach (Tuple<int, string, int> step in new[] { Tuple.Create(3, "未完成任务", 1), Tuple.Create(0, "已完成任务", 2), Tuple.Create(3, "上传任务", 2), Tuple.Create(0, "下载任务", 1) })
            {
                // Each step selects a tab, then hides the window; the tab shown after the tray
                // item depends on the item, not the earlier tab, so from tab 3 one item shows tab
                // 1 and another shows tab 2.
                host.Ui(() => { tabs.SelectedIndex = step.Item1; host.Form.Close(); });
                Assert.False(host.Ui(() => host.Form.Visible));
                // The menu item field's name is the item text followed by ToolStripMenuItem.
                host.Ui(() => host.Field<ToolStripMenuItem>(step.Item2 + "ToolStripMenuItem").PerformClick());
                Assert.True(host.Ui(() => host.Form.Visible));
                Assert.Equal(step.Item3, host.Ui(() => tabs.SelectedIndex));
            }
            host.Call("退出EToolStripMenuItem_Click", null, EventArgs.Empty);
            HelperHost.WaitFor(() => host.Form.IsDisposed, 10, "the helper to quit");
        }
    }

    /// <summary>
    /// The fixture passed in by xunit is shared by every test in this collection, and tests in one
    /// collection do not run in parallel, so its delay setting can be changed and reset per test.
    /// </summary>
    [Collection("stand-in")]
    public class ManageRunningTests
    {
        private readonly StandIn s;

        public ManageRunningTests(StandIn s)
        {
            this.s = s;
        }

        /// <summary>
        /// Copies the panel list on the UI thread so that later enumeration does not race with the
        /// form changing it.
        /// </summary>
        private static List<UcTaskPanel> Panels(HelperHost host)
        {
            return host.Ui(() => host.Field<List<UcTaskPanel>>("TaskPanels").ToList());
        }

        /// <summary>
        /// Serves two files of 8 MiB each (8,388,608 bytes) with a 20 ms delay per chunk so that
        /// both downloads keep running. The first link comes in as a start argument, the second
        /// through WorkerThreadSnapProc. The caller owns the returned host and must dispose it.
        /// </summary>
        private static HelperHost StartTwoSlowDownloads(StandIn s, string dir, string first, string second)
        {
            s.Serve("files/" + first, 8 * 1024 * 1024);
            s.Serve("files/" + second, 8 * 1024 * 1024);
            s.Server.ChunkDelayMs = 20;
            HelperHost host = new HelperHost(dir, args: new[] { s.DownloadLink(first) });
            host.Form.WorkerThreadSnapProc(s.DownloadLink(second));
            // Waits until both panels show progress, i.e. both downloads are really transferring.
            HelperHost.WaitFor(() => Panels(host).Count(p => p.UcTaskInfo.UDCount > 0) == 2, 60, "both downloads to run");
            return host;
        }

        [Fact]
        public void PauseAllResumeAllAndDeleteAllWithTheFiles()
        {
            string dir = HelperHost.NewDir();
            try
            {
                using (HelperHost host = StartTwoSlowDownloads(s, dir, "all1.dat", "all2.dat"))
                {
                    host.Call("PauseAll_Click", null, EventArgs.Empty);
                    // Lets in-flight chunks settle first; two samples one second apart must then
                    // match, showing no progress while paused.
                    Thread.Sleep(1500);
                    long[] paused = Panels(host).Select(p => (long)p.UcTaskInfo.UDCount).ToArray();
                    Thread.Sleep(1000);
                    Assert.Equal(paused, Panels(host).Select(p => (long)p.UcTaskInfo.UDCount).ToArray());
                    Assert.All(Panels(host), p => Assert.Equal(HelperConfig.PausedStatusId, p.UcTaskInfo.StatusId));

                    host.Call("ResumeAll_Click", null, EventArgs.Empty);
                    // Each task must get past even the larger of the two paused counts, proving
                    // both downloads went on.
                    HelperHost.WaitFor(() => Panels(host).All(p => p.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId && (long)p.UcTaskInfo.UDCount > paused.Max()), 30, "both to go on");

                    Task answered = host.Answer("DsDeleteTaskForm", d =>
                    {
                        Assert.True(HelperHost.FieldOf<CheckBox>(d, "cbDeleteFile").Visible);
                        HelperHost.FieldOf<CheckBox>(d, "cbDeleteFile").Checked = true;
                        HelperHost.Click(d, "确定");
                    });
                    host.Call("DeleteAll_Click", null, EventArgs.Empty);
                    answered.Wait();
                    Assert.Empty(Panels(host));
                    // With no running downloads the tab caption has no count.
                    Assert.Equal("正在下载", host.Ui(() => host.Field<TabPage>("tabPage2").Text));
                    // Gives the deletion time before the partial files are checked.
                    Thread.Sleep(1500);
                    Assert.False(File.Exists(Path.Combine(dir, "download", "all1.dat")));
                    Assert.False(File.Exists(Path.Combine(dir, "download", "all2.dat")));
                }
                using (HelperHost host = new HelperHost(dir))
                {
                    Assert.Empty(Panels(host));
                }
            }
            finally
            {
                // Resets the delay so later tests in the collection download at full speed.
                s.Server.ChunkDelayMs = 0;
            }
        }

        [Fact]
        public void RightClickActsOnTheSelectedTaskAndEmptySpaceDoesNothing()
        {
            string dir = HelperHost.NewDir();
            try
            {
                using (HelperHost host = StartTwoSlowDownloads(s, dir, "sel1.dat", "sel2.dat"))
                {
                    FlowLayoutPanel downloads = host.Field<FlowLayoutPanel>("flowLayoutPanel2");
                    ContextMenuStrip menu = host.Field<ContextMenuStrip>("contextMenuStrip2");

                    // a right click on empty space shows no menu
                    host.Ui(() => { Cursor.Position = downloads.PointToScreen(new Point(5, downloads.Height - 5)); });
                    host.Call("OnTaskFlowPanelClicked", downloads, new MouseEventArgs(MouseButtons.Right, 1, 5, downloads.Height - 5, 0));
                    Assert.False(host.Ui(() => menu.Visible));

                    // a right click on the first task selects it and shows the menu
                    UcTaskPanel first = host.Ui(() => (UcTaskPanel)downloads.Controls[0]);
                    // Ten pixels into the first task panel, matching the event's coordinates
                    // below.
                    host.Ui(() => { Cursor.Position = first.PointToScreen(new Point(10, 10)); });
                    host.Call("OnTaskFlowPanelClicked", downloads, new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0));
                    Assert.True(host.Ui(() => menu.Visible && first.Selected));
                    host.Ui(() => menu.Close());
                    string name = first.UcTaskInfo.TaskFileName;
                    // Which file the first panel holds depends on the order the downloads started,
                    // so the other name is derived from it.
                    string other = name == "sel1.dat" ? "sel2.dat" : "sel1.dat";

                    // Pausing acts only on the selected task; the other keeps running.
                    host.Call("暂停所选ToolStripMenuItem_Click", null, EventArgs.Empty);
                    Assert.Equal(HelperConfig.PausedStatusId, host.Tasks(name).First().StatusId);
                    Assert.Equal(HelperConfig.ExecutingStatusId, host.Tasks(other).First().StatusId);

                    Thread.Sleep(1500);
                    host.Call("继续所选ToolStripMenuItem_Click", null, EventArgs.Empty);
                    Assert.Equal(HelperConfig.ExecutingStatusId, host.Tasks(name).First().StatusId);

                    // Confirms without ticking the file option, and only the selected task is
                    // removed from the list.
                    Task answered = host.Answer("DsDeleteTaskForm", d => HelperHost.Click(d, "确定"));
                    host.Call("删除所选ToolStripMenuItem_Click", null, EventArgs.Empty);
                    answered.Wait();
                    Assert.Equal(new[] { other }, Panels(host).Select(p => p.UcTaskInfo.TaskFileName));
                }
            }
            finally
            {
                s.Server.ChunkDelayMs = 0;
            }
        }
    }
}
