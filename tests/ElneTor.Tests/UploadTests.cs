/*
 * Drives whole uploads through a HelperHost started with an upload link. Files are picked through
 * the add dialog, then the tests check what reached the StandIn server's object folder, its
 * FTP/SFTP homes, its report log and the helper's SQLite tables. Server switches such as
 * RefuseObjects, FailPartNumber and AcceptReports live on the shared fixture, so each test resets
 * them in a finally block and a failure cannot leave them set for the next test. Every test works
 * in a fresh folder with seeded random file contents.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ElneTor.Entities;
using ElneTor.Views;
using Xunit;

namespace ElneTor.Tests
{
    [Collection("stand-in")]
    public class UploadTests
    {
        private readonly StandIn s;

        public UploadTests(StandIn s)
        {
            this.s = s;
        }

        /// <summary>
        /// Seeding with size plus name length makes each file's bytes repeatable; good.bin at 1000
        /// bytes, for instance, uses seed 1008.
        /// </summary>
        private static string NewFile(string dir, string name, int size)
        {
            byte[] data = new byte[size];
            new Random(size + name.Length).NextBytes(data);
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>Drops the files on the upload dialog, then presses 开始上传.</summary>
        private static Task Pick(HelperHost host, params string[] files)
        {
            // Callers wait on the returned task, so the dialog has been handled before they look
            // for the new upload task.
            return host.Answer("TaskAddForm", d =>
            {
                DataObject data = new DataObject(DataFormats.FileDrop, files);
                // Calling the drop handler with a FileDrop DataObject feeds the dialog the same
                // data a drag of files carries.
                HelperHost.CallOn(d, "TaskAddForm_DragDrop", d, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Link, DragDropEffects.Link));
                HelperHost.Click(d, "开始上传");
            });
        }

        /// <summary>
        /// The object key is down/Material/, the first two characters of the file id, then the id
        /// plus .bin. An id of heldfile01 therefore maps to down/Material/he/heldfile01.bin, the
        /// path the held-file test writes.
        /// </summary>
        private byte[] Stored(TaskInfo task)
        {
            string key = "down/Material/" + task.TaskFileId.Substring(0, 2) + "/" + task.TaskFileId + ".bin";
            return File.ReadAllBytes(Path.Combine(s.Server.Root, "objects", "bkt", key));
        }

        /// <summary>
        /// Returns the first column of each row as text; each call opens its own connection, so it
        /// can be polled repeatedly while a helper is running.
        /// </summary>
        private static List<string> Column(string dbPath, string sql)
        {
            List<string> values = new List<string>();
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        values.Add(Convert.ToString(reader[0]));
                    }
                }
            }
            return values;
        }

        [Fact]
        public void SmallFileGoesToObjectStorageAndIsReported()
        {
            string dir = HelperHost.NewDir();
            string file = NewFile(dir, "small.bin", 200 * 1024);
            using (HelperHost host = new HelperHost(dir, args: new[] { s.UploadLink(true) }))
            {
                Pick(host, file).Wait();
                // Waits up to 60 seconds for the task to reach the finished status.
                TaskInfo task = host.WaitStatus("small.bin", HelperConfig.FinishedStatusId, 60);
                Assert.Equal(File.ReadAllBytes(file), Stored(task));
                // Both reports must name the file id: the completion report to /upload and the
                // add_upload_list call to /confirmUploadInfo.
                HelperHost.WaitFor(() => s.Server.Reports().Any(r => r.StartsWith("/upload") && r.Contains(task.TaskFileId)), 10, "the completion report");
                Assert.Contains(s.Server.Reports(), r => r.StartsWith("/confirmUploadInfo") && r.Contains("add_upload_list") && r.Contains(task.TaskFileId));
                HelperHost.WaitFor(() => host.Ui(() => host.Field<TabPage>("tabPage3").Text) == "上传记录(1)", 10, "the upload record");
            }
        }

        [Fact]
        public void ASmallFileTheStorageRefusesIsPausedAndNotReportedDone()
        {
            string dir = HelperHost.NewDir();
            string file = NewFile(dir, "refused.bin", 100 * 1024);
            s.Server.RefuseObjects = true;
            try
            {
                using (HelperHost host = new HelperHost(dir, args: new[] { s.UploadLink(true) }))
                {
                    Pick(host, file).Wait();
                    // With object writes refused, the task is expected to end paused. The second
                    // of waiting then checks that it stays paused and that no completion report is
                    // sent.
                    TaskInfo task = host.WaitStatus("refused.bin", HelperConfig.PausedStatusId, 60);
                    Thread.Sleep(1000);
                    Assert.Equal(HelperConfig.PausedStatusId, task.StatusId);
                    Assert.DoesNotContain(s.Server.Reports(), r => r.StartsWith("/upload") && r.Contains(task.TaskFileId));
                }
            }
            finally
            {
                s.Server.RefuseObjects = false;
            }
        }

        [Fact]
        public void PickerRefusesFilesOutsideTheFilterAndEmptyFiles()
        {
            string dir = HelperHost.NewDir();
            string good = NewFile(dir, "good.bin", 1000);
            string other = NewFile(dir, "other.doc", 1000);
            string empty = Path.Combine(dir, "empty.txt");
            File.WriteAllBytes(empty, new byte[0]);
            using (HelperHost host = new HelperHost(dir, args: new[] { s.UploadLink(true) }))
            {
                List<string> messages = new List<string>();
                // Two message boxes are answered one after the other, the second Answer being
                // chained after the first. Both are armed before the drop, which shows them; the
                // assertions below match by content, not by order.
                host.Answer("TaskAddForm", d =>
                {
                    Task emptyMessage = host.Answer("MessageBoxForm", m => { messages.Add(HelperHost.TextOf(m)); HelperHost.Click(m, "OK"); });
                    DataObject data = new DataObject(DataFormats.FileDrop, new[] { good, other, empty });
                    Task unsupported = emptyMessage.ContinueWith(t => host.Answer("MessageBoxForm", m => { messages.Add(HelperHost.TextOf(m)); HelperHost.Click(m, "OK"); }).Wait());
                    HelperHost.CallOn(d, "TaskAddForm_DragDrop", d, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Link, DragDropEffects.Link));
                    ListView list = HelperHost.FieldOf<ListView>(d, "listView1");
                    // Only good.bin stays in the list, and each item's Tag holds its full path.
                    Assert.Equal(new[] { good }, list.Items.Cast<ListViewItem>().Select(i => (string)i.Tag));
                    d.Close();
                }).Wait();
                Assert.Contains(messages, m => m.Contains("为空文件"));
                Assert.Contains(messages, m => m.Contains("不被助手支持文件") && m.Contains("other.doc"));
                // Closing the dialog without pressing start must add no task panels.
                Assert.Empty(host.Ui(() => host.Field<List<UcTaskPanel>>("TaskPanels")));

                // a dialog whose filter is still to be fetched takes a dropped file
                host.Ui(() =>
                {
                    // A dialog created with only a media-type URL has no filter yet, and it still
                    // accepts good.bin.
                    using (TaskAddForm unfetched = new TaskAddForm(null, s.Url + "/mediatypes"))
                    {
                        DataObject data = new DataObject(DataFormats.FileDrop, new[] { good });
                        HelperHost.CallOn(unfetched, "TaskAddForm_DragDrop", unfetched, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Link, DragDropEffects.Link));
                        Assert.Single(HelperHost.FieldOf<ListView>(unfetched, "listView1").Items);
                    }
                });
            }
        }

        [Fact]
        public void AnHttpsStorageAddressAndANameWithQuotesAndAmpersandsArriveIntact()
        {
            string dir = HelperHost.NewDir();
            // The name mixes &, +, #, spaces and double quotes, characters that need escaping in
            // URLs, form bodies and JSON.
            string name = "r&d+1 #x \"q\".bin";
            string file = NewFile(dir, name, 3000);
            using (HelperHost host = new HelperHost(dir, args: new[] { s.UploadLink(true, ossScheme: "https") }))
            {
                Pick(host, file).Wait();
                TaskInfo task = host.WaitStatus(name, HelperConfig.FinishedStatusId, 60);
                Assert.Equal(File.ReadAllBytes(file), Stored(task));
                // This is the name as it appears JSON-escaped; both reports for the task must
                // carry it, hence the count of 2.
                string named = "\"file_name\":\"r&d+1 #x \\\"q\\\".bin\"";
                HelperHost.WaitFor(() => s.Server.Reports().Count(r => r.Contains(task.TaskFileId) && r.Contains(named)) == 2, 10, "both reports with the name");
            }
        }
    

        [Fact]
        public void LargeFileGoesInPartsAndAfterARestartOnlyTheMissingPartsFollow()
        {
            string dir = HelperHost.NewDir();
            // A 25 MiB file is uploaded in parts. With part 3 failing on the server, the first run
            // stops paused after parts 1 and 2.
            string file = NewFile(dir, "large.bin", 25 * 1024 * 1024);
            string db = Path.Combine(dir, "ElneTor.db");
            s.Server.FailPartNumber = 3;
            try
            {
                using (HelperHost host = new HelperHost(dir, args: new[] { s.UploadLink(true) }))
                {
                    Pick(host, file).Wait();
                    host.WaitStatus("large.bin", HelperConfig.PausedStatusId, 120);
                }
                // The first run leaves exactly parts 1 and 2 recorded in T_OssUploadInfo.
                Assert.Equal(new[] { "1", "2" }, Column(db, "select l_PartNumber from T_OssUploadInfo order by l_PartNumber"));
                s.Server.FailPartNumber = 0;
                // Counting the log now lets the checks below skip every request made before the
                // restart.
                int before = s.Requests().Count;
                using (HelperHost host = new HelperHost(dir))
                {
                    Assert.Equal(HelperConfig.PausedStatusId, host.Tasks("large.bin").FirstOrDefault().StatusId);
                    // The resume is triggered on the restarted host by calling the resume-all
                    // handler directly.
                    host.Call("ResumeAll_Click", null, EventArgs.Empty);
                    TaskInfo task = host.WaitStatus("large.bin", HelperConfig.FinishedStatusId, 120);
                    Assert.Equal(File.ReadAllBytes(file), Stored(task));
                }
                // One distinct upload id shows the restart reused the stored upload. The request
                // checks below back this up: no new ?uploads call, no part 1 resent, and part 3
                // accepted with 200.
                Assert.Single(Column(db, "select distinct l_UploadId from T_OssUploadInfo"));
                HelperHost.WaitFor(() => s.Requests().Skip(before).Any(r => r.StartsWith("PUT") && r.Contains("partNumber=3&") && r.EndsWith(" 200")), 10, "the third part");
                Assert.DoesNotContain(s.Requests().Skip(before), r => r.Contains("?uploads") || r.Contains("partNumber=1&"));
            }
            finally
            {
                s.Server.FailPartNumber = 0;
            }
        }

        /// <summary>
        /// The ftp flag selects the info path, the expected port and the home folder. Ports 2121
        /// and 2222 match the FTP and SFTP addresses the fixture was built with.
        /// </summary>
        [Theory]
        [InlineData(true, "ftpinfo", "/tmp/elnetor-ftp")]
        [InlineData(false, "sftpinfo", "/home/elnetor")]
        public void FileArrivesWholeOnTheFtpOrSftpServer(bool ftp, string info, string home)
        {
            string dir = HelperHost.NewDir();
            // The size is 3 MiB plus 17 bytes, so a fixed block size dividing 3 MiB leaves a short
            // tail to transfer.
            string file = NewFile(dir, ftp ? "viaftp.txt" : "viasftp.txt", 3 * 1024 * 1024 + 17);
            using (HelperHost host = new HelperHost(dir, new Dictionary<string, string> { { "UseFtpOrSftp", ftp ? "true" : "false" } }, new[] { s.UploadLink(false, info) }))
            {
                Pick(host, file).Wait();
                TaskInfo task = host.WaitStatus(Path.GetFileName(file), HelperConfig.FinishedStatusId, 60);
                Assert.Equal(new Uri(task.RemoteFile).Port, ftp ? 2121 : 2222);
                // The file arrives under Material/<first two characters of the id>/<id>.txt in the
                // server's home folder.
                string arrived = Path.Combine(home, "Material", task.TaskFileId.Substring(0, 2), task.TaskFileId + ".txt");
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(arrived));
            }
        }

        [Fact]
        public void AFileTheServerHoldsFinishesAtOnceWithItsFileId()
        {
            string dir = HelperHost.NewDir();
            string file = NewFile(dir, "again.bin", 64 * 1024);
            // An object with the same bytes is placed in the bucket as heldfile01. The helper is
            // expected to adopt that id, mark the task as transferred at once and send no PUT.
            string held = Path.Combine(s.Server.Root, "objects", "bkt", "down", "Material", "he", "heldfile01.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(held));
            File.Copy(file, held, true);
            int before = s.Requests().Count;
            using (HelperHost host = new HelperHost(dir, args: new[] { s.UploadLink(true) }))
            {
                Pick(host, file).Wait();
                TaskInfo task = host.WaitStatus("again.bin", HelperConfig.FinishedStatusId, 60);
                Assert.Equal("heldfile01", task.TaskFileId);
                HelperHost.WaitFor(() => task.SecTransfered, 10, "the instant upload mark");
            }
            Assert.DoesNotContain(s.Requests().Skip(before), r => r.StartsWith("PUT"));
        }

        [Fact]
        public void ARefusedCompletionReportIsStoredAndResentLater()
        {
            string dir = HelperHost.NewDir();
            string file = NewFile(dir, "report.bin", 1024 * 1024);
            string db = Path.Combine(dir, "ElneTor.db");
            try
            {
                using (HelperHost host = new HelperHost(dir, args: new[] { s.UploadLink(true) }))
                {
                    Pick(host, file).Wait();
                    // Reports are refused only once the task exists.
                    HelperHost.WaitFor(() => host.Tasks("report.bin").FirstOrDefault() != null, 30, "the new task");
                    s.Server.AcceptReports = false;
                    TaskInfo task = host.WaitStatus("report.bin", HelperConfig.FinishedStatusId, 60);
                    // The refused report is kept as a T_TaskStatusInfo row containing the file id.
                    HelperHost.WaitFor(() => Column(db, "select l_Content from T_TaskStatusInfo").Any(c => c.Contains(task.TaskFileId)), 10, "the stored report");
                    Assert.DoesNotContain(s.Server.Reports(), r => r.StartsWith("/upload") && r.Contains(task.TaskFileId));

                    s.Server.AcceptReports = true;
                    // Once reports are accepted again, the helper resends the stored report within
                    // 30 seconds and deletes its row.
                    HelperHost.WaitFor(() => s.Server.Reports().Any(r => r.StartsWith("/upload") && r.Contains(task.TaskFileId)), 30, "the resent report");
                    HelperHost.WaitFor(() => Column(db, "select l_Content from T_TaskStatusInfo").Count == 0, 10, "the stored report to go");
                }
            }
            finally
            {
                s.Server.AcceptReports = true;
            }
        }
    }
}
