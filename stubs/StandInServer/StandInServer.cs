// Stand-in server for ElneTor's two HTTP peers, so the helper can be run and tested without them:
//  - the helper's web back end: task info (the object-storage access key id, FTP/SFTP info,
//    the instant-upload check), signatures for object-storage requests, reports (task file
//    list and completion), resource bags and their formatted papers, plain downloads and the
//    update index with its installer;
//  - the object storage (an OSS-like bucket reached as http://{bucket}.{host}:{port}/): signed
//    single PUTs and resumable multipart uploads (ObjectStorage.cs).
// It listens on loopback only. Everything it keeps lives under its root folder: objects/,
// uploads/, reports.txt, files/, bags/, formatted/, update/ and secret.txt (the signing
// secret, kept so that a restart does not invalidate an access key id a client has stored).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

namespace ElneTor.StandIn
{
    public partial class StandInServer
    {
        const string InfoKey = "YOUR-16-CHAR-KEY";
        const string TempSuffix = ".standin-tmp";
        static readonly string[] FileRoots = { "files", "bags", "formatted", "update" };

        readonly string bucketHost, ftpInfo, sftpInfo;
        readonly object reportLock = new object();
        readonly ConcurrentDictionary<string, Tuple<long, DateTime, string>> md5Cache =
            new ConcurrentDictionary<string, Tuple<long, DateTime, string>>();
        readonly ConcurrentDictionary<string, bool> formatJobs = new ConcurrentDictionary<string, bool>();
        HttpListener listener;
        Thread acceptThread;
        volatile bool running;

        public int Port { get; private set; }
        public string Root { get; private set; }
        public string Secret { get; private set; }
        public string AccessKeyId { get; private set; }
        /// <summary>False: every task-file-list/completion report is refused and not stored.</summary>
        public bool AcceptReports { get; set; }
        /// <summary>Called once per request with "METHOD host url status".</summary>
        public Action<string> Log { get; set; }
        /// <summary>Pause (ms) per 64 KiB read from a request body or sent from a file: a slow link, so that a transfer can be paused midway.</summary>
        public int ChunkDelayMs { get; set; }
        /// <summary>Part uploads with this part number are refused (0: none), as a broken link would.</summary>
        public int FailPartNumber { get; set; }
        /// <summary>True: whole-object uploads are refused, as a broken link would.</summary>
        public bool RefuseObjects { get; set; }
        /// <summary>Every request handled: method, url, Range header and status.</summary>
        public readonly List<string> Requests = new List<string>();

        /// <param name="port">Port to listen on; 0 picks a free one (see Port after Start).</param>
        /// <param name="ftpInfo">"ip:port:user:pass" served (encrypted) at /ftpinfo, or null.</param>
        /// <param name="sftpInfo">"ip:port:user:pass" served (encrypted) at /sftpinfo, or null.</param>
        public StandInServer(int port, string root, string bucketHost, string ftpInfo, string sftpInfo)
        {
            Port = port;
            Root = Path.GetFullPath(root);
            this.bucketHost = string.IsNullOrEmpty(bucketHost) ? null : bucketHost.ToLowerInvariant();
            this.ftpInfo = ftpInfo;
            this.sftpInfo = sftpInfo;
            AcceptReports = true;
            foreach (string d in new[] { "objects", "uploads", "files", "bags", "formatted", "update" })
                Directory.CreateDirectory(Path.Combine(Root, d));
            string secretFile = Path.Combine(Root, "secret.txt");
            if (!File.Exists(secretFile))
                File.WriteAllText(secretFile, Guid.NewGuid().ToString("N"));
            Secret = File.ReadAllText(secretFile).Trim();
            using (var sha = SHA1.Create())
                AccessKeyId = "STANDIN" + Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(Secret))).Substring(0, 12);
        }

        public void Start()
        {
            if (Port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            if (bucketHost != null)
            {
                // HttpListener binds a host-name prefix to the name's address; keep that loopback.
                IPAddress[] addrs;
                try { addrs = Dns.GetHostAddresses(bucketHost); }
                catch (SocketException) { addrs = new IPAddress[0]; }
                if (addrs.Length == 0 || !addrs.All(IPAddress.IsLoopback))
                    throw new InvalidOperationException("'" + bucketHost + "' must resolve to loopback: add '127.0.0.1 " + bucketHost + "' to /etc/hosts");
            }
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Prefixes.Add("http://localhost:" + Port + "/");
            if (bucketHost != null)
                listener.Prefixes.Add("http://" + bucketHost + ":" + Port + "/");
            listener.Start();
            running = true;
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "StandIn accept" };
            acceptThread.Start();
        }

        public void Stop()
        {
            running = false;
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
            if (acceptThread != null) acceptThread.Join(3000);
        }

        /// <summary>The stored reports, one per line: path, a tab, the raw JSON.</summary>
        public List<string> Reports()
        {
            string file = Path.Combine(Root, "reports.txt");
            lock (reportLock)
                return File.Exists(file) ? File.ReadAllLines(file, Encoding.UTF8).Where(l => l.Length > 0).ToList() : new List<string>();
        }

        void AcceptLoop()
        {
            while (running)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { if (!running) return; Thread.Sleep(20); continue; }
                new Thread(() => Handle(ctx)) { IsBackground = true }.Start();
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            HttpListenerResponse res = ctx.Response;
            int status = 500;
            string failure = string.Empty;
            try
            {
                string raw = req.RawUrl;
                int q = raw.IndexOf('?');
                string path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q));
                var query = ParseQuery(q < 0 ? "" : raw.Substring(q + 1));
                string host = (req.Headers["Host"] ?? "").ToLowerInvariant();
                int colon = host.LastIndexOf(':');
                if (colon > 0 && host.IndexOf(']') < colon) host = host.Substring(0, colon);
                string bucket = BucketOf(host);
                status = bucket != null ? HandleStorage(req, res, bucket, path, query) : HandleBackEnd(req, res, path, query);
            }
            catch (Exception e)
            {
                status = 500;
                failure = " " + e.GetType().Name + ": " + e.Message;
                try { Send(res, 500, "text/plain; charset=utf-8", e.GetType().Name + ": " + e.Message); } catch (Exception) { }
            }
            finally
            {
                try { res.Close(); } catch (Exception) { }
                lock (Requests) Requests.Add(req.HttpMethod + " " + req.RawUrl + " " + req.Headers["Range"] + " " + status + failure);
                var log = Log;
                if (log != null) log(req.HttpMethod + " " + req.Headers["Host"] + " " + req.RawUrl + " " + status);
            }
        }

        int HandleBackEnd(HttpListenerRequest req, HttpListenerResponse res, string path, List<KeyValuePair<string, string>> query)
        {
            string method = req.HttpMethod;
            if (method == "POST" && path.EndsWith("/getSignature", StringComparison.Ordinal))
                return Sign(req, res);
            if (method == "POST" && (path == "/confirmUploadInfo" || path == "/upload"))
                return Report(req, res, path);
            if (method != "GET" && method != "HEAD")
                return NotFound(res);
            if (path.EndsWith("ossinfo", StringComparison.OrdinalIgnoreCase))
            {
                res.AddHeader("ID", AccessKeyId);
                if (bucketHost != null) res.AddHeader("bucket", bucketHost.Substring(0, bucketHost.IndexOf('.') < 0 ? bucketHost.Length : bucketHost.IndexOf('.')));
                return Json(res, 200, "{\"id\":" + J(AccessKeyId) + "}");
            }
            switch (path)
            {
                case "/ftpinfo": return ServerInfo(res, ftpInfo);
                case "/sftpinfo": return ServerInfo(res, sftpInfo);
                case "/secTransfer": return SecTransfer(res, Q(query, "md5"));
                case "/bags": return BagList(res, Q(query, "obj_id_int"));
                case "/paper": return Paper(res, Q(query, "res_id_char"), Q(query, "cname"));
                case "/_control/reports": return Control(res, Q(query, "accept"));
                case "/_control/link":
                    ChunkDelayMs = int.Parse(Q(query, "delay") ?? ChunkDelayMs.ToString());
                    FailPartNumber = int.Parse(Q(query, "failpart") ?? FailPartNumber.ToString());
                    return Send(res, 200, "text/plain", "delay=" + ChunkDelayMs + " failpart=" + FailPartNumber);
            }
            string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 4 && parts[0] == "update" && parts[3] == "index.json")
                return UpdateIndex(res, parts[1], parts[2]);
            if (parts.Length >= 2 && FileRoots.Contains(parts[0]))
                return ServeFile(req, res, SafePath(string.Join("/", parts)));
            return NotFound(res);
        }

        // policy_pre=RAW&policy_next=URL-ENCODED -> DateTime and Signature headers.
        int Sign(HttpListenerRequest req, HttpListenerResponse res)
        {
            string body = Encoding.UTF8.GetString(ReadAll(req));
            const string pre = "policy_pre=", next = "&policy_next=";
            int i = body.IndexOf(next, StringComparison.Ordinal);
            if (!body.StartsWith(pre, StringComparison.Ordinal) || i < 0)
                return Send(res, 400, "text/plain", "expected policy_pre=...&policy_next=...");
            string head = body.Substring(pre.Length, i - pre.Length);
            string foot = HttpUtility.UrlDecode(body.Substring(i + next.Length), Encoding.UTF8);
            string time = DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture);
            string signature = HmacSha1(head + time + foot);
            res.AddHeader("DateTime", time);
            res.AddHeader("Signature", signature);
            return Json(res, 200, "{\"success\":true}");
        }

        int Report(HttpListenerRequest req, HttpListenerResponse res, string path)
        {
            string body = Encoding.UTF8.GetString(ReadAll(req));
            if (!AcceptReports)
                return Json(res, 200, "{\"success\":false,\"info\":\"refused\"}");
            string json = body.StartsWith("jsonStr=", StringComparison.Ordinal) ? HttpUtility.UrlDecode(body.Substring(8), Encoding.UTF8) : body;
            string line = path + "\t" + json.Replace("\r", " ").Replace("\n", " ") + "\n";
            lock (reportLock)
                File.AppendAllText(Path.Combine(Root, "reports.txt"), line, new UTF8Encoding(false));
            return Json(res, 200, "{\"success\":true,\"info\":\"ok\"}");
        }

        int Control(HttpListenerResponse res, string accept)
        {
            if (accept != null)
            {
                AcceptReports = !string.Equals(accept, "false", StringComparison.OrdinalIgnoreCase);
                return Send(res, 200, "text/plain; charset=utf-8", "accept=" + (AcceptReports ? "true" : "false") + "\n");
            }
            var lines = Reports();
            return Send(res, 200, "text/plain; charset=utf-8", lines.Count == 0 ? "" : string.Join("\n", lines) + "\n");
        }

        // Base64(AES-128-ECB-PKCS7(JSON)) of "ip:port:user:pass".
        int ServerInfo(HttpListenerResponse res, string info)
        {
            if (string.IsNullOrEmpty(info)) return NotFound(res);
            string[] p = info.Split(new[] { ':' }, 4);
            if (p.Length < 4) return Send(res, 500, "text/plain", "server info must be ip:port:user:pass");
            string json = "{\"upload_ip\":" + J(p[0]) + ",\"upload_port\":" + J(p[1]) + ",\"upload_username\":" + J(p[2]) + ",\"upload_pass\":" + J(p[3]) + "}";
            using (var aes = new RijndaelManaged { Key = Encoding.UTF8.GetBytes(InfoKey), Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 })
            using (var enc = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(json);
                return Send(res, 200, "text/plain", Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length)));
            }
        }

        int SecTransfer(HttpListenerResponse res, string md5)
        {
            md5 = (md5 ?? "").Trim();
            if (md5.Length > 0)
            {
                foreach (string file in Directory.EnumerateFiles(Path.Combine(Root, "objects"), "*", SearchOption.AllDirectories))
                {
                    if (file.EndsWith(TempSuffix, StringComparison.Ordinal)) continue;
                    if (string.Equals(FileMd5(file), md5, StringComparison.OrdinalIgnoreCase))
                        return Json(res, 200, "{\"success\":true,\"file_id\":" + J(Path.GetFileNameWithoutExtension(file)) + ",\"info\":\"exists\"}");
                }
            }
            return Json(res, 200, "{\"success\":false,\"file_id\":\"\",\"info\":\"not found\"}");
        }

        int BagList(HttpListenerResponse res, string id)
        {
            string dir = IsToken(id) ? Path.Combine(Root, "bags", id) : null;
            if (dir == null || !Directory.Exists(dir))
                return Json(res, 200, "{\"success\":\"false\",\"res_list\":[]}");
            var items = new List<string>();
            foreach (string f in SortedFiles(dir))
                items.Add(BagItem(id + "_" + Path.GetFileName(f), f, "0", "/bags/" + id + "/"));
            string papers = Path.Combine(dir, "papers");
            if (Directory.Exists(papers))
                foreach (string f in SortedFiles(papers))
                    items.Add(BagItem("paper_" + id + "_" + Path.GetFileName(f), f, "1", "/bags/" + id + "/papers/"));
            return Json(res, 200, "{\"success\":\"true\",\"res_list\":[" + string.Join(",", items) + "]}");
        }

        string BagItem(string resId, string file, string paperType, string urlDir)
        {
            string name = Path.GetFileName(file);
            string url = "http://127.0.0.1:" + Port + urlDir + Uri.EscapeDataString(name);
            return "{\"res_id_char\":" + J(resId) + ",\"file_id\":" + J(FileMd5(file)) + ",\"title\":" + J(Path.GetFileNameWithoutExtension(name))
                + ",\"res_format\":" + J(Path.GetExtension(name).TrimStart('.')) + ",\"paper_type\":" + J(paperType)
                + ",\"down_path\":" + J(B64(url)) + "}";
        }

        // A paper is "formatted" by a job that takes about 2 seconds; until its output exists
        // the answer is "waiting".
        int Paper(HttpListenerResponse res, string resId, string cname)
        {
            string id = null, name = null;
            if (resId != null && resId.StartsWith("paper_", StringComparison.Ordinal))
            {
                int i = resId.IndexOf('_', 6);
                if (i > 6) { id = resId.Substring(6, i - 6); name = resId.Substring(i + 1); }
            }
            string src = IsToken(id) && IsFileName(name) ? Path.Combine(Root, "bags", id, "papers", name) : null;
            if (src == null || !File.Exists(src) || !IsToken(cname))
                return Json(res, 404, "{\"success\":\"false\"}");
            string dest = Path.Combine(Root, "formatted", cname, name);
            if (!File.Exists(dest))
            {
                string job = cname + "/" + name;
                if (formatJobs.TryAdd(job, true))
                    new Thread(() => Format(job, src, dest)) { IsBackground = true }.Start();
                return Json(res, 200, "{\"forUrlencoderUrl\":\"waiting\",\"forIsoUrl\":\"\",\"success\":\"true\"}");
            }
            string url = "/formatted/" + Uri.EscapeDataString(cname) + "/" + Uri.EscapeDataString(name);
            return Json(res, 200, "{\"forUrlencoderUrl\":" + J(B64(url)) + ",\"forIsoUrl\":\"\",\"success\":\"true\"}");
        }

        void Format(string job, string src, string dest)
        {
            try
            {
                Thread.Sleep(2000);
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                File.Copy(src, dest + TempSuffix, true);
                if (File.Exists(dest)) File.Delete(dest);
                File.Move(dest + TempSuffix, dest);
            }
            catch (Exception)
            {
                formatJobs.TryRemove(job, out bool ignored);
            }
        }

        int UpdateIndex(HttpListenerResponse res, string guid, string area)
        {
            string dir = IsToken(guid) && IsToken(area) ? Path.Combine(Root, "update", guid, area) : null;
            string versionFile = dir == null ? null : Path.Combine(dir, "version.txt");
            if (versionFile == null || !File.Exists(versionFile)) return NotFound(res);
            var others = SortedFiles(dir).Where(f => { string n = Path.GetFileName(f); return n != "version.txt" && n != "index.json"; }).ToList();
            if (others.Count != 1)
                return Send(res, 404, "text/plain", "update folder must hold version.txt and exactly one installer, found " + others.Count);
            string file = others[0];
            return Json(res, 200, "{\"version_code\":" + J(File.ReadAllText(versionFile).Trim()) + ",\"url\":" + J(Path.GetFileName(file))
                + ",\"md5\":" + J(FileMd5(file)) + ",\"ts\":" + J(File.GetLastWriteTime(file).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)) + "}");
        }

        // Serves a file, whole or from a "Range: bytes=N-" / "bytes=N-M" header, streamed.
        int ServeFile(HttpListenerRequest req, HttpListenerResponse res, string file)
        {
            if (file == null || !File.Exists(file)) return NotFound(res);
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                long total = fs.Length, start = 0, end = total - 1;
                int status = 200;
                string range = req.Headers["Range"];
                if (range != null && range.Trim().StartsWith("bytes=", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the first range of a list such as bytes=0-9,20-29 is served, as one 206
                    // body; an HTTP server that honours every range answers with a
                    // multipart/byteranges body instead.
                    string spec = range.Trim().Substring(6).Split(',')[0].Trim();
                    int dash = spec.IndexOf('-');
                    long a, b;
                    bool ok = dash >= 0;
                    if (ok && dash == 0 && long.TryParse(spec.Substring(1), out b))
                        start = Math.Max(0, total - b);
                    else if (ok && long.TryParse(spec.Substring(0, dash), out a))
                    {
                        start = a;
                        if (dash < spec.Length - 1)
                        {
                            ok = long.TryParse(spec.Substring(dash + 1), out b) && b >= a;
                            if (ok) end = Math.Min(b, total - 1);
                        }
                    }
                    else ok = false;
                    if (ok)
                    {
                        if (start >= total)
                        {
                            res.AddHeader("Content-Range", "bytes */" + total);
                            return Send(res, 416, "text/plain", "range not satisfiable");
                        }
                        status = 206;
                        res.AddHeader("Content-Range", "bytes " + start + "-" + end + "/" + total);
                    }
                    else { start = 0; end = total - 1; }
                }
                res.StatusCode = status;
                res.ContentType = "application/octet-stream";
                res.AddHeader("Accept-Ranges", "bytes");
                res.ContentLength64 = end - start + 1;
                if (req.HttpMethod == "HEAD") return status;
                fs.Position = start;
                var buffer = new byte[65536];
                long left = end - start + 1;
                Stream output = res.OutputStream;
                while (left > 0)
                {
                    int n = fs.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                    if (n <= 0) break;
                    output.Write(buffer, 0, n);
                    left -= n;
                    if (ChunkDelayMs > 0) Thread.Sleep(ChunkDelayMs);
                }
                return status;
            }
        }

        // ---- helpers ----

        string FileMd5(string file)
        {
            var info = new FileInfo(file);
            Tuple<long, DateTime, string> cached;
            if (md5Cache.TryGetValue(file, out cached) && cached.Item1 == info.Length && cached.Item2 == info.LastWriteTimeUtc)
                return cached.Item3;
            string md5;
            using (var alg = MD5.Create())
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                md5 = Hex(alg.ComputeHash(fs)).ToLowerInvariant();
            md5Cache[file] = Tuple.Create(info.Length, info.LastWriteTimeUtc, md5);
            return md5;
        }

        string HmacSha1(string text)
        {
            using (var h = new HMACSHA1(Encoding.UTF8.GetBytes(Secret)))
                return Convert.ToBase64String(h.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        // Maps "a/b/c" to a path under the root; null when it would leave the root.
        string SafePath(string relative)
        {
            string[] parts = relative.Split('/');
            if (parts.Any(p => p.Length == 0 || p == "." || p == ".." || p.IndexOf('\\') >= 0 || p.IndexOf('\0') >= 0))
                return null;
            string full = Path.GetFullPath(Path.Combine(Root, Path.Combine(parts)));
            return full.StartsWith(Root + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? full : null;
        }

        static List<string> SortedFiles(string dir)
        {
            return Directory.GetFiles(dir).Where(f => !f.EndsWith(TempSuffix, StringComparison.Ordinal))
                .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).ToList();
        }

        static bool IsToken(string s)
        {
            return !string.IsNullOrEmpty(s) && s.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.') && s.Trim('.').Length > 0 && !s.Contains("..");
        }

        static bool IsFileName(string s)
        {
            return !string.IsNullOrEmpty(s) && s != "." && s != ".." && s.IndexOfAny(new[] { '/', '\\', '\0' }) < 0;
        }

        static List<KeyValuePair<string, string>> ParseQuery(string query)
        {
            var list = new List<KeyValuePair<string, string>>();
            foreach (string part in query.Split('&'))
            {
                if (part.Length == 0) continue;
                int eq = part.IndexOf('=');
                string name = HttpUtility.UrlDecode(eq < 0 ? part : part.Substring(0, eq));
                string value = eq < 0 ? null : HttpUtility.UrlDecode(part.Substring(eq + 1));
                if (name.Length > 0) list.Add(new KeyValuePair<string, string>(name, value));
            }
            return list;
        }

        static string Q(List<KeyValuePair<string, string>> query, string name)
        {
            foreach (var kv in query)
                if (kv.Key == name) return kv.Value ?? "";
            return null;
        }

        static byte[] ReadAll(HttpListenerRequest req)
        {
            using (var ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        static void Drain(HttpListenerRequest req)
        {
            try { req.InputStream.CopyTo(Stream.Null); } catch (Exception) { }
        }

        static int Send(HttpListenerResponse res, int status, string contentType, string body)
        {
            byte[] data = Encoding.UTF8.GetBytes(body);
            res.StatusCode = status;
            res.ContentType = contentType;
            res.ContentLength64 = data.Length;
            res.OutputStream.Write(data, 0, data.Length);
            return status;
        }

        static int Json(HttpListenerResponse res, int status, string json)
        {
            return Send(res, status, "application/json; charset=utf-8", json);
        }

        static int NotFound(HttpListenerResponse res)
        {
            return Send(res, 404, "text/plain", "not found");
        }

        static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        static string B64(string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }

        // A JSON string literal.
        static string J(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in s ?? "")
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8090;
            string root = "/tmp/standin", bucketHost = null, ftp = null, sftp = null;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port": port = int.Parse(value, CultureInfo.InvariantCulture); i++; break;
                    case "--root": root = value; i++; break;
                    case "--bucket-host": bucketHost = value; i++; break;
                    case "--ftp": ftp = value; i++; break;
                    case "--sftp": sftp = value; i++; break;
                    default:
                        Console.Error.WriteLine("usage: StandInServer.exe [--port 8090] [--root /tmp/standin] [--bucket-host bkt.oss.localtest]"
                            + " [--ftp ip:port:user:pass] [--sftp ip:port:user:pass]");
                        return 2;
                }
            }
            var server = new StandInServer(port, root, bucketHost, ftp, sftp);
            server.Log = line => { Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + line); Console.Out.Flush(); };
            server.Start();
            Console.WriteLine("StandInServer listening on 127.0.0.1:" + server.Port + " root " + server.Root
                + (bucketHost != null ? " bucket host " + bucketHost : "") + " access key id " + server.AccessKeyId);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
