/*
 * Checks two pieces of helper logic against the shared StandIn fixture. The first is how stored
 * multipart-upload parts become a CompleteMultipartUpload body. The second is an md5-checked HTTP
 * download that resumes, restarts or fails depending on what is already on disk and how the server
 * treats Range. Each test builds its own HelperHost or download object, while the fixture's server
 * and request log are shared by every class in the collection.
 */
using System.IO;
using System.Linq;
using System.Xml;
using ElneTor.FileDownload;
using ElneTor.Utils;
using Xunit;

namespace ElneTor.Tests
{
    /// <summary>
    /// Joining the collection gives these tests the one StandIn instance that xUnit creates for the
    /// whole collection, so its request log also holds requests from other classes.
    /// </summary>
    [Collection("stand-in")]
    public class RuleTests
    {
        private readonly StandIn s;

        public RuleTests(StandIn s)
        {
            this.s = s;
        }

        [Fact]
        public void StoredPartsGiveTheCompleteXmlTheLastPartAndTheUploadId()
        {
            using (HelperHost host = new HelperHost())
            {
                int part = 0;
                string xml = string.Empty, uploadId = string.Empty;
                // With nothing stored yet for upload 41, the lookup returns false.
                Assert.False(host.Form.GetMaxOssUploadPartNumber(41, ref part, ref xml, ref uploadId));

                // Parts are stored out of order and a second upload (42) is mixed in, so the
                // lookup has to filter by id and order by part number.
                Assert.True(host.Form.ProcUpdateOssUploadInfo(41, 2, "\"B2\"", "UP1"));
                Assert.True(host.Form.ProcUpdateOssUploadInfo(41, 1, "\"A1\"", "UP1"));
                Assert.True(host.Form.ProcUpdateOssUploadInfo(42, 1, "\"C1\"", "UP2"));
                // Part 2 is the highest number stored for 41, and the XML lists the parts
                // ascending with their ETags, quotes kept.
                Assert.True(host.Form.GetMaxOssUploadPartNumber(41, ref part, ref xml, ref uploadId));
                Assert.Equal(2, part);
                Assert.Equal("UP1", uploadId);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                Assert.Equal(new[] { "1", "2" }, doc.SelectNodes("/CompleteMultipartUpload/Part/PartNumber").Cast<XmlNode>().Select(n => n.InnerText));
                Assert.Equal(new[] { "\"A1\"", "\"B2\"" }, doc.SelectNodes("/CompleteMultipartUpload/Part/ETag").Cast<XmlNode>().Select(n => n.InnerText));
            }
        }

        [Fact]
        public void ADownloadWithMd5ResumesOnlyTheSameContentAndChecksTheResult()
        {
            // Serve seeds Random with the size, so these 300000 bytes are the same on every run;
            // the md5 is taken from the file on disk.
            byte[] served = s.Serve("files/checked.bin", 300000);
            string url = s.Url + "/files/checked.bin";
            string dir = HelperHost.NewDir();
            // the helper joins its download paths with "\\" (MONO_IOMAP maps them)
            string path = dir + "\\checked.bin";
            string md5 = Md5Check.getMD5Hash(Path.Combine(s.Server.Root, "files", "checked.bin"));
            FileDownload.FileDownload download = new FileDownload.FileDownload();
            download.SetDownloadBehavior(new HttpDownload());

            // With no file at the path, the check returns 0.
            Assert.Equal(0, DownloadCheck.CheckFileExists(path, path + ".txt", md5));

            // a part of the same content, marked by its txt: only the rest is fetched
            File.WriteAllBytes(path, served.Take(100000).ToArray());
            File.WriteAllText(path + ".txt", md5);
            Assert.Equal(2, DownloadCheck.CheckFileExists(path, path + ".txt", md5));
            // The query suffix is appended to the URL, which is why the log entry below can be
            // matched on ?t=1 and bytes=100000-; a finished download removes the .txt marker.
            Assert.Equal(0, download.PerformDownload(url, path, md5, "?t=1"));
            Assert.Equal(served, File.ReadAllBytes(path));
            Assert.False(File.Exists(path + ".txt"));
            HelperHost.WaitFor(() => s.Requests().Any(r => r.StartsWith("GET /files/checked.bin?t=1 bytes=100000-") && r.EndsWith(" 206")), 10, "the range request");

            // complete and right: nothing to do; a part of other content starts again
            Assert.Equal(4, DownloadCheck.CheckFileExists(path, path + ".txt", md5));
            File.WriteAllBytes(path, new byte[5000]);
            File.WriteAllText(path + ".txt", "0123456789abcdef0123456789abcdef");
            // A 5000-byte file whose marker names a different md5 gives 3, and the download after
            // it replaces the file whole.
            Assert.Equal(3, DownloadCheck.CheckFileExists(path, path + ".txt", md5));
            Assert.Equal(0, download.PerformDownload(url, path, md5, string.Empty));
            Assert.Equal(served, File.ReadAllBytes(path));

            // a server that ignores the range sends it all, and the part is written afresh
            using (PlainServer plain = new PlainServer(p => served))
            {
                // PlainServer answers 200 with the full body. If that body were appended after the
                // 100000 bytes kept, the file would be 400000 bytes and the comparison below would
                // fail.
                File.WriteAllBytes(path, served.Take(100000).ToArray());
                File.WriteAllText(path + ".txt", md5);
                Assert.Equal(0, download.PerformDownload(plain.Url + "/checked.bin", path, md5, string.Empty));
                Assert.Equal(served, File.ReadAllBytes(path));
            }

            // a file that does not match the md5 given fails the check
            File.Delete(path);
            // With the file deleted, the download starts fresh, and an md5 unlike the served
            // file's makes it return -3.
            Assert.Equal(-3, download.PerformDownload(url, path, "0123456789abcdef0123456789abcdef", string.Empty));
        }
    }
}
