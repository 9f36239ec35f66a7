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
    public class DownloadTests
    {
        private readonly StandIn s;

        public DownloadTests(StandIn s)
        {
            this.s = s;
        }

        private static int Execute(string dbPath, string sql)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void SmallFileLandsInTheSaveFolderAndMovesToTheRecords()
        {
            byte[] served = s.Serve("files/small.dat", 700 * 1024);
            using (HelperHost host = new HelperHost(args: new[] { s.DownloadLink("small.dat") }))
            {
                host.WaitStatus("small.dat", HelperConfig.FinishedStatusId, 60);
                Assert.Equal(served, File.ReadAllBytes(Path.Combine(host.Dir, "download", "small.dat")));
                HelperHost.WaitFor(() => host.Ui(() => host.Field<TabPage>("tabPage4").Text) == "下载记录(1)", 10, "the download record");
            }
        }

        [Fact]
        public void LargeFileIsPausedMidwayAndResumedWithARange()
        {
            byte[] served = s.Serve("files/large.dat", 12 * 1024 * 1024 + 5);
            s.Server.ChunkDelayMs = 10;
            try
            {
                using (HelperHost host = new HelperHost(args: new[] { s.DownloadLink("large.dat") }))
                {
                    HelperHost.WaitFor(() => host.Tasks("large.dat").Any(t => t.UDCount > 1024 * 1024), 60, "the download to start");
                    host.Call("PauseAll_Click", null, EventArgs.Empty);
                    host.WaitStatus("large.dat", HelperConfig.PausedStatusId, 30);
                    string saved = Path.Combine(host.Dir, "download", "large.dat");
                    // the worker stops at its next read and closes the file
                    Thread.Sleep(1500);
                    long partial = new FileInfo(saved).Length;
                    Assert.InRange(partial, 1, served.Length - 1);

                    s.Server.ChunkDelayMs = 0;
                    host.Call("ResumeAll_Click", null, EventArgs.Empty);
                    host.WaitStatus("large.dat", HelperConfig.FinishedStatusId, 60);
                    Assert.Equal(served, File.ReadAllBytes(saved));
                    HelperHost.WaitFor(() => s.Requests().Any(r => r.StartsWith("GET /files/large.dat bytes=" + partial + "-") && r.EndsWith(" 206")), 10, "the range request");
                }
            }
            finally
            {
                s.Server.ChunkDelayMs = 0;
            }
        }

        [Fact]
        public void TheSameLinkAgainAsksAndOnlyYesDownloadsAgain()
        {
            s.Serve("files/twice.dat", 1000);
            string link = s.DownloadLink("twice.dat");
            using (HelperHost host = new HelperHost(args: new[] { link }))
            {
                host.WaitStatus("twice.dat", HelperConfig.FinishedStatusId, 60);

                Task no = host.Answer("MessageBoxForm", m => HelperHost.Click(m, "No"));
                host.Form.WorkerThreadSnapProc(link);
                no.Wait();
                Thread.Sleep(1000);
                Assert.Single(host.Tasks("twice.dat"));

                Task yes = host.Answer("MessageBoxForm", m => HelperHost.Click(m, "Yes"));
                host.Form.WorkerThreadSnapProc(link);
                yes.Wait();
                HelperHost.WaitFor(() => host.Tasks("twice.dat").Count(t => t.StatusId == HelperConfig.FinishedStatusId) == 2, 60, "the second download");
            }
        }

        [Fact]
        public void ABagIsDownloadedIntoItsFolderWithItsFormattedPaper()
        {
            byte[] a = s.Serve("bags/61/a.txt", 3000);
            byte[] b = s.Serve("bags/61/b.pdf", 200 * 1024);
            byte[] paper = s.Serve("bags/61/papers/test.doc", 5000);
            using (HelperHost host = new HelperHost(args: new[] { s.DownloadLink("bag61", "61") }))
            {
                TaskInfo task = host.WaitStatus("bag61", HelperConfig.FinishedStatusId, 90);
                string folder = Path.Combine(host.Dir, "download", "bag61");
                Assert.Equal(a, File.ReadAllBytes(Path.Combine(folder, "a.txt")));
                Assert.Equal(b, File.ReadAllBytes(Path.Combine(folder, "b.pdf")));
                Assert.Equal(paper, File.ReadAllBytes(Path.Combine(folder, "test.doc")));
                Assert.Equal(3UL, task.UDTotal);
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + host.Form.DbPath))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand("select count(*) from T_BagInfo where l_DealMark = '1'", conn))
                    {
                        Assert.Equal(3L, (long)cmd.ExecuteScalar());
                    }
                }
                HelperHost.WaitFor(() => s.Requests().Any(r => r.StartsWith("GET /formatted/") && r.EndsWith(" 200")), 10, "the formatted paper request");
            }
        }

        [Fact]
        public void ARestartDownloadsOnlyTheBagsNotYetDone()
        {
            s.Serve("bags/62/one.txt", 1000);
            byte[] two = s.Serve("bags/62/two.txt", 2000);
            string dir = HelperHost.NewDir();
            using (HelperHost host = new HelperHost(dir, args: new[] { s.DownloadLink("bag62", "62") }))
            {
                host.WaitStatus("bag62", HelperConfig.FinishedStatusId, 60);
            }
            // as if the helper had quit before the second bag was done
            string db = Path.Combine(dir, "ElneTor.db");
            string second = Path.Combine(dir, "download", "bag62", "two.txt");
            File.Delete(second);
            Assert.Equal(1, Execute(db, "update T_BagInfo set l_DealMark = null where l_SavePath like '%two.txt'"));
            Execute(db, "update T_TaskExecuteInfo set l_StatusId = " + HelperConfig.ExecutingStatusId + ", l_UDCount = 1");
            int before = s.Requests().Count;
            using (HelperHost host = new HelperHost(dir))
            {
                host.WaitStatus("bag62", HelperConfig.FinishedStatusId, 60);
                Assert.Equal(two, File.ReadAllBytes(second));
            }
            HelperHost.WaitFor(() => s.Requests().Skip(before).Any(r => r.StartsWith("GET /bags/62/two.txt")), 10, "the second bag's request");
            Assert.DoesNotContain(s.Requests().Skip(before), r => r.StartsWith("GET /bags/62/one.txt") || r.StartsWith("GET /bags?"));
        }

        [Fact]
        public void AFileNameLeavingTheSaveFolderIsRefused()
        {
            s.Serve("files/escape.dat", 100);
            string dir = HelperHost.NewDir();
            string link = StandIn.Link("{\"uploadOrDownload\":false,\"file_name\":\"..\\\\escape.dat\",\"localFile\":\"" + s.Url + "/files/escape.dat\",\"type\":\"1\"}");
            using (HelperHost host = new HelperHost(dir))
            {
                host.Form.WorkerThreadSnapProc(link);
                Thread.Sleep(2000);
                Assert.Empty(host.Ui(() => host.Field<List<UcTaskPanel>>("TaskPanels")));
            }
            Assert.False(File.Exists(Path.Combine(dir, "escape.dat")));
        }
    }
}
