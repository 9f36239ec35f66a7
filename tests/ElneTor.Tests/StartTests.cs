using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using ElneTor.Views;
using System.Data.SQLite;
using System.Windows.Forms;
using ElneTor.Entities;
using Xunit;

namespace ElneTor.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartCreatesTheDatabaseAndReadsConfigAndStatuses()
        {
            string dir = HelperHost.NewDir();
            using (HelperHost host = new HelperHost(dir))
            {
                Assert.True(host.Started);
                Assert.Equal(3, host.Form.Config.MaxUploadConcurrency);
                Assert.Equal(1, host.Form.Config.RetryInterval);
                Assert.Equal(HelperConfig.NotStartStatusId, host.Form.Config.TaskStatus["未开始上传"]);
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + host.Form.DbPath))
                {
                    conn.Open();
                    List<string> tables = new List<string>();
                    using (SQLiteCommand cmd = new SQLiteCommand("select name from sqlite_master where type='table'", conn))
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            tables.Add(reader.GetString(0));
                        }
                    }
                    Assert.Contains("T_HelperConfig", tables);
                    Assert.Contains("T_TaskInfo", tables);
                    Assert.Contains("T_TaskExecuteInfo", tables);
                }

                TaskInfo done = new TaskInfo { UploadOrDownload = true, TaskFileName = "a.txt", StatusId = HelperConfig.FinishedStatusId, UDTotal = 5, UDCount = 5 };
                string err = string.Empty;
                Assert.True(host.Form.SyncTaskInfo("Data Source=" + host.Form.DbPath, ref done, ref err), err);
            }

            using (HelperHost host = new HelperHost(dir))
            {
                Assert.Equal("上传记录(1)", host.Ui(() => host.Field<TabPage>("tabPage3").Text));
                Assert.Equal("正在上传", host.Ui(() => host.Field<TabPage>("tabPage1").Text));
            }
        }
    

        [Fact]
        public void ASecondStartHandsItsLinkToTheRunningHelper()
        {
            string link = "dsud://" + Convert.ToBase64String(Encoding.UTF8.GetBytes(
                "{\"uploadOrDownload\":false,\"file_name\":\"hand.bin\",\"localFile\":\"http://127.0.0.1:9/hand.bin\",\"type\":\"1\"}")) + "/";
            using (HelperHost host = new HelperHost())
            {
                bool started = true;
                Thread second = new Thread(() =>
                {
                    HelperForm other = new HelperForm();
                    other.DbPath = host.Form.DbPath;
                    started = other.Start(new[] { link });
                    other.Dispose();
                });
                second.Start();
                second.Join();
                Assert.False(started);
                HelperHost.WaitFor(() => host.Ui(() => host.Field<List<UcTaskPanel>>("TaskPanels").Any(p => p.UcTaskInfo.TaskFileName == "hand.bin")), 20, "the handed task");
                Assert.Equal(1, host.Ui(() => host.Field<TabControl>("tabControl1").SelectedIndex));
            }
        }
    }
}
