using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
            Assert.True(form.SyncTaskInfo("Data Source=" + form.DbPath, ref task, ref err), err);
            return task;
        }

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
            string kept = Path.Combine(dir, "kept.txt");
            string gone = Path.Combine(dir, "gone.txt");
            File.WriteAllText(kept, "abc");
            File.WriteAllText(gone, "abc");
            using (HelperHost host = new HelperHost(dir, beforeStart: form =>
            {
                Seed(form, false, kept);
                Seed(form, false, gone);
                Seed(form, true, Path.Combine(dir, "up.txt"));
            }))
            {
                Assert.Equal("下载记录(2)", host.Ui(() => host.Field<TabPage>("tabPage4").Text));
                Assert.Equal("上传记录(1)", host.Ui(() => host.Field<TabPage>("tabPage3").Text));
                Assert.NotNull(host.Ui(() => host.Field<FlowLayoutPanel>("flowLayoutPanel1").BackgroundImage));

                // select the record of gone.txt and delete it with its file
                host.Ui(() => host.Field<TabControl>("tabControl1").SelectedIndex = 3);
                host.Ui(() =>
                {
                    FlowLayoutPanel records = host.Field<FlowLayoutPanel>("flowLayoutPanel4");
                    UcTaskPanel panel = records.Controls.Cast<UcTaskPanel>().First(p => p.UcTaskInfo.TaskFileName == "gone.txt");
                    host.Form.ProcUpdateSelectedPanelEx(panel, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0), false);
                });
                Task answered = host.Answer("DsDeleteTaskForm", d =>
                {
                    HelperHost.FieldOf<CheckBox>(d, "cbDeleteFile").Checked = true;
                    HelperHost.Click(d, "确定");
                });
                host.Call("删除所选任务ToolStripMenuItem_Click", null, EventArgs.Empty);
                answered.Wait();
                Assert.Equal("下载记录(1)", host.Ui(() => host.Field<TabPage>("tabPage4").Text));
                Assert.False(File.Exists(gone));
                Assert.True(File.Exists(kept));
                Assert.Equal(HelperConfig.TaskDeletedStatusId, StatusInDb(host.Form, "select * from T_TaskInfo join T_TaskExecuteInfo on T_TaskInfo.l_TaskId = T_TaskExecuteInfo.l_TaskId where l_TaskFileName = 'gone.txt'"));

                // clear the upload records after the yes/no question
                host.Ui(() => host.Field<TabControl>("tabControl1").SelectedIndex = 2);
                answered = host.Answer("MessageBoxForm", d => HelperHost.Click(d, "Yes"));
                host.Call("toolStripLabel1_Click", null, EventArgs.Empty);
                answered.Wait();
                Assert.Equal("上传记录", host.Ui(() => host.Field<TabPage>("tabPage3").Text));
            }

            // after a restart only the kept record is there
            using (HelperHost host = new HelperHost(dir))
            {
                Assert.Equal("下载记录(1)", host.Ui(() => host.Field<TabPage>("tabPage4").Text));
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
                    HelperHost.FieldOf<TextBox>(d, "tbDownloadSavePath").Text = string.Empty;
                    Task message = host.Answer("MessageBoxForm", m =>
                    {
                        Assert.Contains("您还没有输入下载文件保存路径", HelperHost.TextOf(m));
                        HelperHost.Click(m, "OK");
                    });
                    HelperHost.Click(d, "修改配置");
                    Assert.True(d.Visible);
                    HelperHost.FieldOf<ComboBox>(d, "cbbMaxDownload").SelectedItem = "1";
                    HelperHost.FieldOf<TextBox>(d, "tbDownloadSavePath").Text = folder;
                    HelperHost.Click(d, "修改配置");
                });
                host.Call("toolStripButton1_Click", null, EventArgs.Empty);
                refused.Wait();
                Assert.Equal(1, host.Form.Config.MaxDownloadConcurrency);
                Assert.Equal(folder, host.Form.Config.DownloadFileSavePath);
                Assert.Equal(1, host.Field<IWorkItemsGroup>("_groupItemsDealDownloadTask").Concurrency);
            }
            using (HelperHost host = new HelperHost(dir, new Dictionary<string, string> { { "UdpPort", "17911" } }))
            {
                Assert.Equal(1, host.Form.Config.MaxDownloadConcurrency);
            }
        }

        [Fact]
        public void ClosingHidesToTheTrayAndTheTrayMenuQuits()
        {
            HelperHost host = new HelperHost();
            host.Ui(() => host.Form.Close());
            HelperHost.WaitFor(() => !host.Ui(() => host.Form.Visible), 10, "the window to hide");
            Assert.True(host.Ui(() => host.Field<NotifyIcon>("notifyIcon1").Visible));

            host.Call("notifyIcon1_Click_1", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Assert.True(host.Ui(() => host.Form.Visible));

            host.Call("退出EToolStripMenuItem_Click", null, EventArgs.Empty);
            HelperHost.WaitFor(() => host.Form.IsDisposed, 10, "the helper to quit");
        }
    }
}
