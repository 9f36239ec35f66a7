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

        /// <summary>
        /// Runs one statement on the helper's database over a fresh connection and returns the
        /// affected row count; the bag restart test asserts that count so that a WHERE clause
        /// matching nothing fails loudly.
        /// </summary>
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

        /// <summary>
        /// Counts bag rows whose l_DealMark is '1', which these tests treat as fetched; SQLite's
        /// count(*) comes back as a long, hence the cast.
        /// </summary>
        private static long BagsDone(string dbPath)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand("select count(*) from T_BagInfo where l_DealMark = '1'", conn))
                {
                    return (long)cmd.ExecuteScalar();
                }
            }
        }

        [Fact]
        public void SmallFileLandsInTheSaveFolderAndMovesToTheRecords()
        {
            // s.Serve returns the bytes it serves, so the saved file can be compared byte for
            // byte.
            byte[] served = s.Serve("files/small.dat", 700 * 1024);
            using (HelperHost host = new HelperHost(args: new[] { s.DownloadLink("small.dat") }))
            {
                host.WaitStatus("small.dat", HelperConfig.FinishedStatusId, 60);
                Assert.Equal(served, File.ReadAllBytes(Path.Combine(host.Dir, "download", "small.dat")));
                // The tab title is read on the UI thread through host.Ui and polled for up to 10
                // seconds, because it is not checked at the same moment as the finished status.
                HelperHost.WaitFor(() => host.Ui(() => host.Field<TabPage>("tabPage4").Text) == "下载记录(1)", 10, "the download record");
            }
        }

        [Fact]
        public void APartOfASmallFileFromAServerIgnoringRangeIsWrittenAfresh()
        {
            // A seeded Random gives the same 300000 bytes on every run; PlainServer hands them
            // back for any path.
            byte[] served = new byte[300000];
            new Random(3).NextBytes(served);
            string dir = HelperHost.NewDir();
            string file = Path.Combine(dir, "download", "plain.dat");
            using (PlainServer plain = new PlainServer(path => served))
            {
                using (HelperHost host = new HelperHost(dir, args: new[] { StandIn.Link("{\"uploadOrDownload\":false,\"file_name\":\"plain.dat\",\"localFile\":\"" + plain.Url + "/plain.dat\",\"type\":\"1\"}") }))
                {
                    host.WaitStatus("plain.dat", HelperConfig.FinishedStatusId, 60);
                }
                // as if the helper had quit after the first 1000 bytes
                File.WriteAllBytes(file, served.Take(1000).ToArray());
                // Marks the task executing with 1000 bytes done, so the second host resumes it; if
                // a whole body coming back were appended after the 1000 kept bytes, the file would
                // be 301000 bytes long and the equality check below would fail.
                Execute(Path.Combine(dir, "ElneTor.db"), "update T_TaskExecuteInfo set l_StatusId = " + HelperConfig.ExecutingStatusId + ", l_UDCount = 1000");
                using (HelperHost host = new HelperHost(dir))
                {
                    host.WaitStatus("plain.dat", HelperConfig.FinishedStatusId, 60);
                    Assert.Equal(served, File.ReadAllBytes(file));
                }
            }
        }

        [Fact]
        public void LargeFileIsPausedMidwayAndResumedWithARange()
        {
            // 12 MiB plus 5 bytes is 193 reads of at most 64 KiB; at 10 ms each the transfer takes
            // at least about 1.93 seconds, long enough to pause it midway.
            byte[] served = s.Serve("files/large.dat", 12 * 1024 * 1024 + 5);
            s.Server.ChunkDelayMs = 10;
            try
            {
                using (HelperHost host = new HelperHost(args: new[] { s.DownloadLink("large.dat") }))
                {
                    // Waiting past 1 MiB (16 chunks, at least 160 ms) makes the pause land inside
                    // the file rather than before it.
                    HelperHost.WaitFor(() => host.Tasks("large.dat").Any(t => t.UDCount > 1024 * 1024), 60, "the download to start");
                    host.Call("PauseAll_Click", null, EventArgs.Empty);
                    host.WaitStatus("large.dat", HelperConfig.PausedStatusId, 30);
                    string saved = Path.Combine(host.Dir, "download", "large.dat");
                    // the worker stops at its next read and closes the file
                    Thread.Sleep(1500);
                    long partial = new FileInfo(saved).Length;
                    // The saved length must lie strictly between zero and the full size, or the
                    // pause did not happen midway.
                    Assert.InRange(partial, 1, served.Length - 1);

                    // The delay is removed before resuming, so the rest arrives at full speed
                    // within the 60-second wait.
                    s.Server.ChunkDelayMs = 0;
                    host.Call("ResumeAll_Click", null, EventArgs.Empty);
                    host.WaitStatus("large.dat", HelperConfig.FinishedStatusId, 60);
                    Assert.Equal(served, File.ReadAllBytes(saved));
                    HelperHost.WaitFor(() => s.Requests().Any(r => r.StartsWith("GET /files/large.dat bytes=" + partial + "-") && r.EndsWith(" 206")), 10, "the range request");
                }
            }
            finally
            {
                // Reset in finally because the fixture is shared; a leftover delay would slow
                // every later download.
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

                // The answering task is started before the link is fed again, and it is awaited
                // only after WorkerThreadSnapProc returns.
                Task no = host.Answer("MessageBoxForm", m => HelperHost.Click(m, "No"));
                host.Form.WorkerThreadSnapProc(link);
                no.Wait();
                // After No, the test gives a new task time to appear before asserting there is
                // still only one.
                Thread.Sleep(1000);
                Assert.Single(host.Tasks("twice.dat"));

                Task yes = host.Answer("MessageBoxForm", m => HelperHost.Click(m, "Yes"));
                host.Form.WorkerThreadSnapProc(link);
                yes.Wait();
                // After Yes, two finished tasks with the same name are expected: the first
                // download and the repeat.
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
                // UDTotal counts items: 2 files plus 1 paper makes 3, and all three rows are
                // expected to carry the done mark.
                Assert.Equal(3UL, task.UDTotal);
                Assert.Equal(3L, BagsDone(host.Form.DbPath));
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
            // Clears the done mark on exactly one row, matched by its save path, after that row's
            // file has been deleted.
            Assert.Equal(1, Execute(db, "update T_BagInfo set l_DealMark = null where l_SavePath like '%two.txt'"));
            Execute(db, "update T_TaskExecuteInfo set l_StatusId = " + HelperConfig.ExecutingStatusId + ", l_UDCount = 1");
            // Requests logged before this index belong to the first run; only the ones after it
            // are checked.
            int before = s.Requests().Count;
            using (HelperHost host = new HelperHost(dir))
            {
                host.WaitStatus("bag62", HelperConfig.FinishedStatusId, 60);
                Assert.Equal(two, File.ReadAllBytes(second));
            }
            HelperHost.WaitFor(() => s.Requests().Skip(before).Any(r => r.StartsWith("GET /bags/62/two.txt")), 10, "the second bag's request");
            // Neither one.txt nor the /bags list is requested again after the restart.
            Assert.DoesNotContain(s.Requests().Skip(before), r => r.StartsWith("GET /bags/62/one.txt") || r.StartsWith("GET /bags?"));
        }

        [Fact]
        public void UntitledBagItemsAreKeptApartAndOnlyTheItemsReallyFetchedCountAsDone()
        {
            byte[] one = new byte[2000], two = new byte[3000];
            new Random(1).NextBytes(one);
            new Random(2).NextBytes(two);
            // A port from PlainServer.FreePort with nothing started on it, so f3's download cannot
            // connect.
            string unreachable = "http://127.0.0.1:" + PlainServer.FreePort() + "/f3";
            string dir = HelperHost.NewDir();
            Directory.CreateDirectory(Path.Combine(dir, "download", "bag70"));
            // f2.txt is seeded with the first 100 bytes of its content before the host starts.
            File.WriteAllBytes(Path.Combine(dir, "download", "bag70", "f2.txt"), two.Take(100).ToArray());
            PlainServer plain = null;
            Func<string, string, string, string> item = (id, title, url) => "{\"res_id_char\":\"r" + id + "\",\"file_id\":\"" + id + "\",\"title\":\"" + title
                + "\",\"res_format\":\"txt\",\"paper_type\":\"0\",\"down_path\":\"" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(url)) + "\"}";
            // The lambda reads plain.Url only when a request arrives, after plain has been
            // assigned; any path other than /f1 and /f2 gets the list of f1, f2 and the
            // unreachable f3.
            using (plain = new PlainServer(path => path == "/f1" ? one : path == "/f2" ? two : System.Text.Encoding.UTF8.GetBytes("{\"success\":\"true\",\"res_list\":["
                + item("f1", "", plain.Url + "/f1") + "," + item("f2", "", plain.Url + "/f2") + "," + item("f3", "gone", unreachable) + "]}")))
            using (HelperHost host = new HelperHost(dir, args: new[] { StandIn.Link("{\"uploadOrDownload\":false,\"file_name\":\"bag70\",\"localFile\":\"" + plain.Url
                + "\",\"url\":\"" + plain.Url + "/bags?obj_id_int\",\"type\":\"1\",\"obj_id_int\":\"70\"}") }))
            {
                // With f3 unreachable, the task is awaited as paused; f1 and f2 must still be
                // whole in separate files, f2 despite its 100-byte seed, and exactly 2 rows must
                // count as done.
                host.WaitStatus("bag70", HelperConfig.PausedStatusId, 60);
                Assert.Equal(one, File.ReadAllBytes(Path.Combine(dir, "download", "bag70", "f1.txt")));
                Assert.Equal(two, File.ReadAllBytes(Path.Combine(dir, "download", "bag70", "f2.txt")));
                Assert.Equal(2L, BagsDone(host.Form.DbPath));
            }
        }

        [Fact]
        public void AFileNameLeavingTheSaveFolderIsRefused()
        {
            s.Serve("files/escape.dat", 100);
            string dir = HelperHost.NewDir();
            // After JSON unescaping, file_name is ..\escape.dat, which points one folder above the
            // download folder.
            string link = StandIn.Link("{\"uploadOrDownload\":false,\"file_name\":\"..\\\\escape.dat\",\"localFile\":\"" + s.Url + "/files/escape.dat\",\"type\":\"1\"}");
            using (HelperHost host = new HelperHost(dir))
            {
                host.Form.WorkerThreadSnapProc(link);
                Thread.Sleep(2000);
                // No task panel may be created for the refused link, and below no file may appear
                // one level above the download folder.
                Assert.Empty(host.Ui(() => host.Field<List<UcTaskPanel>>("TaskPanels")));
            }
            Assert.False(File.Exists(Path.Combine(dir, "escape.dat")));
        }
    }
}
