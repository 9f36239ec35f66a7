using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ElneTor.StandIn;
using Xunit;

namespace ElneTor.Tests
{
    /// <summary>
    /// The web back end and object storage stand-in, started once for all tests on a free port.
    /// Object storage needs "127.0.0.1 bkt.oss.localtest" in /etc/hosts (.ci/run adds it).
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string BucketHost = "bkt.oss.localtest";
        public readonly StandInServer Server;
        public readonly string Url;

        public StandIn()
        {
            int port = PlainServer.FreePort();
            Server = new StandInServer(port, HelperHost.NewDir(), BucketHost,
                "127.0.0.1:2121:elnetor:elnetor-pass", "127.0.0.1:2222:elnetor:elnetor-pass");
            Server.Start();
            Url = "http://127.0.0.1:" + port;
        }

        /// <summary>The requests the stand-in has answered so far.</summary>
        public System.Collections.Generic.List<string> Requests()
        {
            lock (Server.Requests)
            {
                return new System.Collections.Generic.List<string>(Server.Requests);
            }
        }

        /// <summary>Puts a file of random bytes under the served files folder.</summary>
        public byte[] Serve(string relativePath, int size)
        {
            byte[] data = new byte[size];
            new Random(size).NextBytes(data);
            string path = Path.Combine(Server.Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            return data;
        }

        /// <summary>A dsud:// link holding this JSON, as a web page makes it.</summary>
        public static string Link(string json)
        {
            return "dsud://" + Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) + "/";
        }

        /// <summary>An upload link; oss chooses object storage, else the ftp/sftp info named.</summary>
        public string UploadLink(bool oss, string lanInfo = "ftpinfo", string ossScheme = "http")
        {
            return Link("{\"filter\":[{\"disc\":\"数据文件\",\"content\":\"*.bin,txt\"}],\"ossCloudOrSftp\":" + (oss ? "true" : "false")
                + ",\"uploadOrDownload\":true,\"confirmUploadInfo\":\"" + Url + "/confirmUploadInfo\",\"upload\":\"" + Url + "/upload\""
                + ",\"cookieJson\":{\"person_id\":\"7\",\"identity_id\":\"5\",\"person_name\":\"张老师\",\"token\":\"t0k\"}"
                + ",\"ossInfoUrl\":\"" + Url + "/ossinfo\",\"ossServer\":\"" + ossScheme + "://" + BucketHost + ":" + Server.Port + "/\""
                + ",\"sftpInfoUrl\":\"" + Url + "/" + lanInfo + "\",\"secTranster\":\"" + Url + "/secTransfer?md5=\""
                + ",\"type\":\"2\",\"upload_type\":\"1\",\"obj_id_int\":\"900\"}");
        }

        /// <summary>A download link of one served file, or of a bag when objId is given.</summary>
        public string DownloadLink(string fileName, string objId = null)
        {
            return Link("{\"uploadOrDownload\":false,\"ossCloudOrSftp\":false,\"file_name\":\"" + fileName + "\""
                + ",\"localFile\":\"" + (objId == null ? Url + "/files/" + fileName : Url) + "\""
                + ",\"url\":\"" + Url + "/bags?obj_id_int\",\"confirmUploadInfo\":\"" + Url + "/paper?res_id_char\""
                + ",\"upload\":\"" + Url + "/upload\",\"type\":\"1\"" + (objId == null ? "" : ",\"obj_id_int\":\"" + objId + "\"")
                + ",\"cookieJson\":{\"person_id\":\"7\",\"identity_id\":\"5\",\"person_name\":\"张老师\",\"token\":\"t0k\"}}");
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    /// <summary>
    /// A bare HTTP server on loopback that answers every request with 200 and the bytes the
    /// function gives for its path and query, ignoring Range as some servers do.
    /// </summary>
    public sealed class PlainServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly System.Threading.Thread accept;
        public readonly string Url;

        public PlainServer(Func<string, byte[]> answer)
        {
            Url = "http://127.0.0.1:" + FreePort();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            accept = new System.Threading.Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext c = listener.GetContext();
                        byte[] body = answer(c.Request.RawUrl);
                        c.Response.ContentLength64 = body.Length;
                        c.Response.OutputStream.Write(body, 0, body.Length);
                        c.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true };
            accept.Start();
        }

        /// <summary>A loopback port nothing listens on.</summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
            accept.Join(3000);
        }
    }

    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }
}
