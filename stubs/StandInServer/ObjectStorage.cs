// The object-storage half of the stand-in: an OSS-like bucket reached as {bucket}.{host}.
// Every request is signed: Authorization "OSS {id}:{Base64(HMAC-SHA1(secret, string to sign))}".
// Objects live in objects/{bucket}/{key}; multipart uploads in uploads/{uploadId}/ (upload.txt
// holds bucket and key, {n}.part and {n}.etag each part), so they survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ElneTor.StandIn
{
    public partial class StandInServer
    {
        static readonly string[] SubResources = { "partNumber", "uploadId", "uploads" };

        static string BucketOf(string host)
        {
            IPAddress ignored;
            if (host.Length == 0 || host == "localhost" || IPAddress.TryParse(host.Trim('[', ']'), out ignored)) return null;
            int dot = host.IndexOf('.');
            return dot > 0 ? host.Substring(0, dot) : null;
        }

        int HandleStorage(HttpListenerRequest req, HttpListenerResponse res, string bucket, string path, List<KeyValuePair<string, string>> query)
        {
            string key = path.TrimStart('/');
            string problem = CheckSignature(req, bucket, key, query);
            if (problem != null)
            {
                Drain(req);
                return XmlError(res, 403, problem.StartsWith("InvalidAccessKeyId", StringComparison.Ordinal) ? "InvalidAccessKeyId" : "SignatureDoesNotMatch", problem);
            }
            string objectFile = key.Length == 0 ? null : SafePath("objects/" + bucket + "/" + key);
            if (objectFile == null)
            {
                Drain(req);
                return XmlError(res, 400, "InvalidObjectName", "bad object key");
            }
            string uploadId = Q(query, "uploadId"), partNumber = Q(query, "partNumber");
            bool uploads = Q(query, "uploads") != null;
            string method = req.HttpMethod;
            if (method == "PUT" && uploadId == null && partNumber == null && !uploads)
                return PutObject(req, res, objectFile);
            if (method == "POST" && uploads)
                return InitiateUpload(req, res, bucket, key);
            if (method == "PUT" && uploadId != null && partNumber != null)
                return PutPart(req, res, bucket, key, uploadId, partNumber);
            if (method == "POST" && uploadId != null)
                return CompleteUpload(req, res, bucket, key, uploadId, objectFile);
            Drain(req);
            return XmlError(res, 404, "NotSupported", "no such operation");
        }

        // Returns null when the request is signed correctly, else what is wrong.
        string CheckSignature(HttpListenerRequest req, string bucket, string key, List<KeyValuePair<string, string>> query)
        {
            var sb = new StringBuilder();
            sb.Append(req.HttpMethod).Append('\n')
              .Append(req.Headers["Content-MD5"] ?? "").Append('\n')
              .Append(req.Headers["Content-Type"] ?? "").Append('\n')
              .Append(req.Headers["Date"] ?? "").Append('\n');
            var ossHeaders = req.Headers.AllKeys
                .Where(n => n.StartsWith("x-oss-", StringComparison.OrdinalIgnoreCase))
                .Select(n => new KeyValuePair<string, string>(n.ToLowerInvariant(), (req.Headers[n] ?? "").Trim()))
                .OrderBy(h => h.Key, StringComparer.Ordinal);
            foreach (var h in ossHeaders)
                sb.Append(h.Key).Append(':').Append(h.Value).Append('\n');
            sb.Append('/').Append(bucket).Append('/').Append(key);
            // Only partNumber, uploadId and uploads are signed as subresources here, while OSS
            // also signs others such as acl and the response-* overrides.
            var sub = query.Where(kv => SubResources.Contains(kv.Key)).OrderBy(kv => kv.Key, StringComparer.Ordinal)
                .Select(kv => string.IsNullOrEmpty(kv.Value) ? kv.Key : kv.Key + "=" + kv.Value).ToList();
            if (sub.Count > 0) sb.Append('?').Append(string.Join("&", sub));
            string toSign = sb.ToString();

            string auth = req.Headers["Authorization"] ?? "";
            int colon = auth.LastIndexOf(':');
            if (!auth.StartsWith("OSS ", StringComparison.Ordinal) || colon < 0)
                return "SignatureDoesNotMatch: missing or malformed Authorization header";
            // The Date header here is only signed, never compared with the clock, unlike OSS,
            // which refuses a request whose time is too far off with RequestTimeTooSkewed.
            if (auth.Substring(4, colon - 4).Trim() != AccessKeyId)
                return "InvalidAccessKeyId: unknown access key id";
            if (auth.Substring(colon + 1).Trim() != HmacSha1(toSign))
                return "SignatureDoesNotMatch: string to sign was " + toSign.Replace("\n", "\\n");
            return null;
        }

        int PutObject(HttpListenerRequest req, HttpListenerResponse res, string objectFile)
        {
            if (RefuseObjects)
            {
                Drain(req);
                return XmlError(res, 500, "InternalError", "objects are refused on purpose");
            }
            string tmp = objectFile + "." + Guid.NewGuid().ToString("N") + TempSuffix;
            string md5;
            long length = Receive(req, tmp, out md5);
            if (req.ContentLength64 >= 0 && length != req.ContentLength64)
            {
                File.Delete(tmp);
                return XmlError(res, 400, "IncompleteBody", "body shorter than Content-Length");
            }
            Replace(tmp, objectFile);
            res.AddHeader("ETag", "\"" + md5 + "\"");
            return Send(res, 200, "text/plain", "");
        }

        int InitiateUpload(HttpListenerRequest req, HttpListenerResponse res, string bucket, string key)
        {
            Drain(req);
            string id = Guid.NewGuid().ToString("N");
            string dir = Path.Combine(Root, "uploads", id);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "upload.txt"), bucket + "\n" + key + "\n", new UTF8Encoding(false));
            return Xml(res, 200, "<InitiateMultipartUploadResult><Bucket>" + X(bucket) + "</Bucket><Key>" + X(key)
                + "</Key><UploadId>" + id + "</UploadId></InitiateMultipartUploadResult>");
        }

        int PutPart(HttpListenerRequest req, HttpListenerResponse res, string bucket, string key, string uploadId, string partNumber)
        {
            string dir = UploadDir(bucket, key, uploadId);
            int n;
            if (dir == null)
            {
                Drain(req);
                return XmlError(res, 404, "NoSuchUpload", "no such upload: " + uploadId);
            }
            if (!int.TryParse(partNumber, out n) || n < 1 || n > 10000)
            {
                Drain(req);
                return XmlError(res, 400, "InvalidArgument", "partNumber must be 1..10000");
            }
            if (n == FailPartNumber)
            {
                Drain(req);
                return XmlError(res, 500, "InternalError", "part " + n + " is refused on purpose");
            }
            long expected = req.ContentLength64;
            Match range = Regex.Match(req.Headers["x-oss-copy-source-range"] ?? "", @"^\s*bytes=(\d+)-(\d+)\s*$");
            string tmp = Path.Combine(dir, n + ".part." + Guid.NewGuid().ToString("N") + TempSuffix);
            string md5;
            long length = Receive(req, tmp, out md5);
            bool shortBody = expected >= 0 && length != expected;
            // Here x-oss-copy-source-range only checks the length of the uploaded body, whereas in
            // OSS that header belongs to UploadPartCopy, which takes the part's bytes from an
            // existing object named by x-oss-copy-source.
            if (range.Success && length != long.Parse(range.Groups[2].Value) - long.Parse(range.Groups[1].Value) + 1)
                shortBody = true;
            if (shortBody)
            {
                File.Delete(tmp);
                return XmlError(res, 400, "IncompleteBody", "part " + n + " has " + length + " bytes, not the length announced");
            }
            Replace(tmp, Path.Combine(dir, n + ".part"));
            File.WriteAllText(Path.Combine(dir, n + ".etag"), md5);
            res.AddHeader("ETag", "\"" + md5 + "\"");
            return Send(res, 200, "text/plain", "");
        }

        int CompleteUpload(HttpListenerRequest req, HttpListenerResponse res, string bucket, string key, string uploadId, string objectFile)
        {
            string body = Encoding.UTF8.GetString(ReadAll(req)).TrimStart('\uFEFF', ' ', '\r', '\n', '\t');
            string dir = UploadDir(bucket, key, uploadId);
            if (dir == null)
                return XmlError(res, 404, "NoSuchUpload", "no such upload: " + uploadId);
            var parts = new List<string>();
            foreach (Match m in Regex.Matches(body, @"<Part>(.*?)</Part>", RegexOptions.Singleline))
            {
                Match number = Regex.Match(m.Groups[1].Value, @"<PartNumber>\s*(\d+)\s*</PartNumber>");
                Match etag = Regex.Match(m.Groups[1].Value, @"<ETag>(.*?)</ETag>", RegexOptions.Singleline);
                if (!number.Success || !etag.Success)
                    return XmlError(res, 400, "MalformedXML", "a Part lacks PartNumber or ETag");
                int n = int.Parse(number.Groups[1].Value);
                string file = Path.Combine(dir, n + ".part"), etagFile = Path.Combine(dir, n + ".etag");
                if (!File.Exists(file) || !File.Exists(etagFile) || NormalEtag(File.ReadAllText(etagFile)) != NormalEtag(etag.Groups[1].Value))
                    return XmlError(res, 400, "InvalidPart", "part " + n + " is missing or its ETag does not match");
                parts.Add(file);
            }
            // This stub neither requires parts listed in ascending order nor enforces a minimum
            // size for parts before the last, unlike OSS, which answers InvalidPartOrder and
            // EntityTooSmall (parts under 100 KB).
            if (parts.Count == 0)
                return XmlError(res, 400, "MalformedXML", "no parts listed");
            string tmp = objectFile + "." + Guid.NewGuid().ToString("N") + TempSuffix;
            Directory.CreateDirectory(Path.GetDirectoryName(objectFile));
            string md5;
            using (var alg = MD5.Create())
            {
                using (var output = new FileStream(tmp, FileMode.Create, FileAccess.Write))
                using (var hashing = new CryptoStream(output, alg, CryptoStreamMode.Write))
                    foreach (string part in parts)
                        using (var input = File.OpenRead(part))
                            input.CopyTo(hashing, 65536);
                md5 = Hex(alg.Hash);
            }
            Replace(tmp, objectFile);
            Directory.Delete(dir, true);
            // The ETag here is the MD5 of the whole object, unlike OSS, where the ETag of a
            // multipart object is not that MD5 and ends with "-" and the number of parts.
            res.AddHeader("ETag", "\"" + md5 + "\"");
            return Xml(res, 200, "<CompleteMultipartUploadResult><Bucket>" + X(bucket) + "</Bucket><Key>" + X(key)
                + "</Key><ETag>\"" + md5 + "\"</ETag></CompleteMultipartUploadResult>");
        }

        // The folder of an upload in progress for this bucket and key, or null.
        string UploadDir(string bucket, string key, string uploadId)
        {
            if (!IsToken(uploadId)) return null;
            string dir = Path.Combine(Root, "uploads", uploadId);
            string info = Path.Combine(dir, "upload.txt");
            if (!File.Exists(info)) return null;
            string[] lines = File.ReadAllLines(info, Encoding.UTF8);
            return lines.Length >= 2 && lines[0] == bucket && lines[1] == key ? dir : null;
        }

        // Streams the request body into a file; returns its length and MD5 (upper-case hex).
        long Receive(HttpListenerRequest req, string file, out string md5)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            long total = 0;
            try
            {
                using (var alg = MD5.Create())
                {
                    using (var output = new FileStream(file, FileMode.Create, FileAccess.Write))
                    {
                        var buffer = new byte[65536];
                        int n;
                        while ((n = req.InputStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            alg.TransformBlock(buffer, 0, n, null, 0);
                            output.Write(buffer, 0, n);
                            total += n;
                            if (ChunkDelayMs > 0) Thread.Sleep(ChunkDelayMs);
                        }
                    }
                    alg.TransformFinalBlock(new byte[0], 0, 0);
                    md5 = Hex(alg.Hash);
                }
            }
            catch (Exception)
            {
                File.Delete(file);
                throw;
            }
            return total;
        }

        static void Replace(string tmp, string target)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            if (File.Exists(target)) File.Delete(target);
            File.Move(tmp, target);
        }

        static string NormalEtag(string etag)
        {
            return etag.Replace("&quot;", "").Replace("\"", "").Trim().ToUpperInvariant();
        }

        static int Xml(HttpListenerResponse res, int status, string xml)
        {
            return Send(res, status, "application/xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + xml);
        }

        static int XmlError(HttpListenerResponse res, int status, string code, string message)
        {
            return Xml(res, status, "<Error><Code>" + X(code) + "</Code><Message>" + X(message) + "</Message></Error>");
        }

        static string X(string s)
        {
            return SecurityElement.Escape(s);
        }
    }
}
