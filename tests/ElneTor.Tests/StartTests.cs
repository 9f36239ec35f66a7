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
    [Collection("stand-in")]
    public class StartTests
    {
        private readonly StandIn s;

        public StartTests(StandIn s)
        {
            this.s = s;
        }

        [Fact]
        public void FirstStartCreatesTheDatabaseAndReadsConfigAndStatuses()
        {
            // Both hosts share this folder, so the second start reopens the database the first one
            // created.
            string dir = HelperHost.NewDir();
            using (HelperHost host = new HelperHost(dir))
            {
                Assert.True(host.Started);
                // These are the values a freshly created database yields: upload concurrency 3 and
                // retry interval 1.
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

                // A finished upload task is written directly, so the second start has exactly one
                // record to count in the record tab's title.
                TaskInfo done = new TaskInfo { UploadOrDownload = true, TaskFileName = "a.txt", StatusId = HelperConfig.FinishedStatusId, UDTotal = 5, UDCount = 5 };
                string err = string.Empty;
                Assert.True(host.Form.SyncTaskInfo("Data Source=" + host.Form.DbPath, ref done, ref err), err);
            }

            using (HelperHost host = new HelperHost(dir))
            {
                // Ui runs the read on the form's thread, since WinForms controls belong to the
                // thread that created them.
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
                // Starting as true means the assertion below can only pass if Start itself
                // returned false.
                bool started = true;
                // A second HelperForm on its own thread plays a second launch with the same
                // database path; its Start returns false and the link ends up as a task in the
                // first host.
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
                // Waits up to 20 seconds for a panel named hand.bin in the running host, then
                // expects the tab control to have switched to index 1.
                HelperHost.WaitFor(() => host.Ui(() => host.Field<List<UcTaskPanel>>("TaskPanels").Any(p => p.UcTaskInfo.TaskFileName == "hand.bin")), 20, "the handed task");
                Assert.Equal(1, host.Ui(() => host.Field<TabControl>("tabControl1").SelectedIndex));
            }
        }
    

        /// <summary>
        /// Writes the offered version into update/&lt;guid&gt;/area/version.txt under the server
        /// root, and returns config keys that point the helper's update check at that folder. A
        /// fresh guid per test keeps both the served folders and the temp download folders apart.
        /// </summary>
        private Dictionary<string, string> UpdateConfig(string guid, string version)
        {
            string folder = System.IO.Path.Combine(s.Server.Root, "update", guid, "area");
            System.IO.Directory.CreateDirectory(folder);
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "version.txt"), version);
            return new Dictionary<string, string>
            {
                { "AutoUpdate", "true" }, { "UpdateServer", "127.0.0.1" }, { "UpdatePort", s.Server.Port.ToString() },
                { "UpdatePath", "update" }, { "UpdateGuid", guid }, { "UpdateAreaGuid", "area" }, { "UrlAppend", "?t=1" },
            };
        }

        [Fact]
        public void ANewerVersionIsDownloadedCheckedAndOffered()
        {
            string guid = Guid.NewGuid().ToString("N");
            Dictionary<string, string> config = UpdateConfig(guid, "1.5");
            byte[] setup = s.Serve("update/" + guid + "/area/setup.sh", 40000);
            string offered = null;
            using (HelperHost host = new HelperHost(config: config))
            {
                // The helper downloads setup.sh and then shows a message box; the test captures
                // its text and answers No, so no update runs.
                host.Answer("MessageBoxForm", m => { offered = HelperHost.TextOf(m); HelperHost.Click(m, "No"); }).Wait();
            }
            Assert.Contains("是否立即更新", offered);
            // The installer lands in a temp folder named by the guid, byte for byte as served.
            Assert.Equal(setup, System.IO.File.ReadAllBytes(System.IO.Path.Combine(System.IO.Path.GetTempPath(), guid, "setup.sh")));
        }

        [Fact]
        public void TheSameVersionDownloadsNothing()
        {
            string guid = Guid.NewGuid().ToString("N");
            Dictionary<string, string> config = UpdateConfig(guid, "1.0");
            s.Serve("update/" + guid + "/area/setup.sh", 40000);
            using (HelperHost host = new HelperHost(config: config))
            {
                // The index.json request marks that the check has run; the extra second gives any
                // unwanted setup.sh download time to show up in the log.
                HelperHost.WaitFor(() => s.Requests().Any(r => r.StartsWith("GET /update/" + guid + "/area/index.json")), 20, "the version check");
                Thread.Sleep(1000);
            }
            Assert.DoesNotContain(s.Requests(), r => r.Contains(guid + "/area/setup.sh"));
            Assert.False(System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetTempPath(), guid, "setup.sh")));
        }

        /// <summary>
        /// The expected result is 1 when the offered version is newer, 0 when equal and -1
        /// otherwise. For example, 1.9 against 1.10 gives 1 because the minor parts compare as
        /// numbers (9 &lt; 10), not as text. The pair 1.0 and 1.0.1 is pinned at -1.
        /// </summary>
        [Theory]
        [InlineData("1.0", "1.5", 1)]
        [InlineData("1.5", "1.5", 0)]
        [InlineData("2.0", "1.9", -1)]
        [InlineData("1.9", "1.10", 1)]
        [InlineData("1.0", "1.0.1", -1)]
        public void VersionsCompareByMajorThenMinor(string current, string offered, int expected)
        {
            Assert.Equal(expected, ElneTor.Utils.VersionCompareUtil.CompareVersion(current, offered));
        }
    }
}
