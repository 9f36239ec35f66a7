/*
 * Uploads local files to an OSS bucket over HTTP, using signatures obtained from a remote signing
 * service rather than a secret held by the client. get_OSSInfo first fills the access key id and
 * bucket name from response headers. Each later request builds the verb, content-type and
 * canonical-resource parts of the string to sign and sends them to SignatureURL, or, when
 * BatchSignature is set, sends them as a gzipped JSON list to BatchSignatureURL. The returned
 * signature and date go into the Authorization and Date headers. Files up to 1 GiB go up in one
 * PUT; multipart uploads get an upload id, PUT numbered parts, collect each part's ETag into a
 * CompleteMultipartUpload document and post it. PreUploadID, UploadedPartNumber and
 * UploadedPartXml let a caller resume an upload, the UpdateTaskInfo and DeleUpdateOssUploadInfo
 * callbacks report each finished part, and the parallel path queues parts on a SmartThreadPool of
 * up to five threads that the constructor starts.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Threading;
using System.Xml;
using System.Security.Cryptography;
using System.Web;
using ElneTor.Views;
using ElneTor.Entities;
using ElneTor.Utils;
using Amib.Threading;
using Ionic.Zlib;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;


namespace ElneTor.Utils
{
    public class OssHelper
    {

        /// <summary>
        /// Called with the panel's task info after each part is accepted, both in the sequential
        /// panel upload and, under lock(this), in the pool worker. It is invoked without a null
        /// check, so it must be assigned before a panel multipart upload starts.
        /// </summary>
        public DeleUtils.UpdateTaskInfo UpdateTaskInfo;

        /// <summary>
        /// Receives the task's unique id, the one-based number of the part just accepted, its ETag
        /// and the upload id. These are the same kinds of values that PreUploadID and
        /// UploadedPartXml carry when resuming. Like UpdateTaskInfo, it is called without a null
        /// check.
        /// </summary>
        public DeleUtils.UpdateOssUploadInfo DeleUpdateOssUploadInfo;
        /// <summary>
        /// 断点续传 需要续传的文件开始index
        /// </summary>
        public int UploadedPartNumber = 0;

        /// <summary>
        /// 断点续传 已经续传了的文件
        /// </summary>
        public string UploadedPartXml = string.Empty;

        /// <summary>
        /// 是否直接获取到了签名信息
        /// </summary>
        private bool _succGetInfo = false;

        /// <summary>
        /// 数据库中已经存储了的上传id
        /// </summary>
        public string PreUploadID = string.Empty;

        /// <summary>
        /// Endpoint of the JSON batch form of get_assign. The constructor derives it from the same
        /// base as SignatureURL and OssInfoURL, and in this class it is only used on paths guarded
        /// by BatchSignature.
        /// </summary>
        public string BatchSignatureURL;

        /// <summary>
        /// 是否使用批量签名
        /// </summary>
        public bool BatchSignature;


        /// <summary>
        /// 签名信息
        /// </summary>
        public string SignatureURL
        {
            get { return _SignatureURL; }
            set { _SignatureURL = value; }
        }

        /// <summary>
        /// //签名所用的url 
        /// </summary>
        public string OssInfoURL
        {
            get { return _OssInfoURL; }
            set { _OssInfoURL = value; }
        }

        /// <summary>
        /// /阿里的ossid 一个id多个bucket 根据ossinfourl返回的bucket字符串得到
        /// </summary>
        public string OSSAccessKeyId
        {
            get { return _OSSAccessKeyId; }
            set { _OSSAccessKeyId = value; }
        }

        /// <summary>
        /// 站点host
        /// </summary>
        public string Host
        {
            get { return _host; }
            set { _host = value; }
        }

        /// <summary>
        /// bucket名称
        /// </summary>
        public string BucketName
        {
            get { return _bucketName; }
            set { _bucketName = value; }
        }

        /// <summary>
        /// 是否成功获取到签名信息
        /// </summary>
        public bool SuccGetInfo
        {
            get { return _succGetInfo; }
            set { _succGetInfo = value; }
        }


        /// <summary>
        /// 断点续传 重新签名
        /// </summary>
        public bool GetSignatureSpan = false;

        public DateTime TimeSignature = DateTime.MinValue;

        public long SignatureLastTime = 0;
        /// <summary>
        /// 签名cookie
        /// </summary>
        public string CookieInfo { get; set; }

        private string _SignatureURL = "";

        private string _OssInfoURL = "";

        private string _OSSAccessKeyId = "";

        private string _host = "";

        private string _bucketName = "";

        /// <summary>
        /// Sent as the Content-Type header of every OSS upload request and also written into the
        /// signed prefix; the header and the signed text have to match for the signature to verify.
        /// The batch policies spell out 'application/octet-stream' instead of reading this field,
        /// so changing it means changing those strings too.
        /// </summary>
        private string contentType = "application/octet-stream";


        /// <summary>
        /// Created once per helper by InitThreadPool. uploadLargeFileByThread queues every pending
        /// part of a file on it, so at most five parts are in flight at once, and a pause cancels
        /// what is still queued.
        /// </summary>
        private SmartThreadPool _smartThreadPool = null;
        /// <summary>
        /// Delegate bound to WorkerThreadUploadAliyunOss; each queued work item passes one
        /// AliyunOssUploadInfo to it.
        /// </summary>
        private WorkItemCallback _cbUploadAliyunOss = null;
        /// <summary>
        /// A ManualResetEvent that starts unsignaled. While nothing sets it, WaitOne(50) in the
        /// panel single-PUT loop is a plain 50 ms pause after each 32 KiB write, which caps that
        /// upload near 32768 bytes per 50 ms, about 640 KiB/s. Once set, it stays set and the pause
        /// disappears.
        /// </summary>
        public System.Threading.ManualResetEvent EventWait = new System.Threading.ManualResetEvent(false); 

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="host"></param>
        /// <param name="ossActionBaseURI"></param>
        public OssHelper(string host = "", string ossActionBaseURI = "")
        {
            // Starts empty rather than null because the info and signing requests add it as the
            // Cookie header value.
            this.CookieInfo = string.Empty;

            if (host != "")
            {
                Host = host;
            }

            if (ossActionBaseURI != "")
            {
                string tempURI = ossActionBaseURI;
                if (!(tempURI.StartsWith("https://") || tempURI.StartsWith("http://")))
                {
                    tempURI = "http://" + tempURI;
                }

                if (tempURI.EndsWith("/"))
                {
                    tempURI = tempURI.Substring(0, tempURI.Length - 1);
                }

                SignatureURL = tempURI + "/evredor_yy/ypt/uploadres/getSignature";
                BatchSignatureURL = tempURI + "/evredor_yy/ypt/uploadres/batchGetSignature";
                OssInfoURL = tempURI + "/evredor_yy/ypt/uploadres/getOssInfo";
            }

            // The pool is started for every instance, even when only the single-PUT or sequential
            // multipart paths are used.
            InitThreadPool();
        }


        /// <summary>
        /// Uploads a whole file in one signed PUT and returns true only when the response carries
        /// an ETag that is not empty. Files larger than 1 GiB (1073741824 bytes) are handed to the
        /// 2 MiB multipart overload of uploadLargeFile, which ignores preSignature. A non-empty
        /// preSignature skips the signing call. Its sigTime has to be the exact date string that
        /// was signed; without one, the current UTC time in RFC 1123 form is sent, which only
        /// verifies if the signature was made for that same second.
        /// </summary>
        public bool uploadFile(string localFile, string targetObject, ref string errMsg, string preSignature = "", string sigTime = "")
        {
            FileStream fs = null;
            //get file size

            try
            {
                fs = new FileStream(localFile, FileMode.Open, FileAccess.Read);
                // The stream is closed before delegating because the multipart path reads the file
                // by path and opens its own stream for each part.
                if (fs.Length > 1073741824)
                {
                    fs.Close();
                    return this.uploadLargeFile(localFile, targetObject, ref errMsg);
                }
            }
            catch (Exception e)
            {
                InfoLog.write("uploadFile new filestream发生异常: " + e.Message, true);
                return false;
            }

            // The prefix is the verb, an empty Content-MD5 line and the content type; the suffix
            // is the canonical resource '/bucket/key'. The Date line belongs between them and is
            // left to the signing service. That service sends back the date it used, so the
            // request must carry that same date.
            string policy_prefix = String.Format("PUT\n{0}\n{1}\n", "", this.contentType);
            string policy_suffix = String.Format("\n/{0}/{1}", this._bucketName, targetObject);

            string signatureTime = "";
            string signature = string.Empty;

            int result = 0;

            try
            {
                if (string.IsNullOrEmpty(preSignature))
                {
                    // This get_assign overload returns 0 after reading the Signature and DateTime
                    // response headers, and 4 when the request throws, with the exception text in
                    // errMsg.
                    result = this.get_assign(policy_prefix, policy_suffix, ref signature, ref signatureTime, ref errMsg, false);
                    if (result != 0)
                    {
                        if (fs != null)
                        {
                            fs.Close();
                        }
                        InfoLog.write("获取签名失败: " + errMsg, true);
                        return false;
                    }
                }
                else
                {
                    signature = preSignature;
                    if (!string.IsNullOrEmpty(sigTime))
                    {
                        signatureTime = sigTime;
                    }
                    else
                    {
                        // The 'R' format gives RFC 1123 text in GMT, the form the Date header uses
                        // and that DateTime.Parse reads back below.
                        signatureTime = string.Format("{0:R}", DateTime.UtcNow);
                    }

                }

            }
            catch (Exception e)
            {
                InfoLog.write("get_assign发生异常: " + e.Message, true);
                return false;
            }


            // Virtual-hosted style: the bucket becomes a subdomain of Host and the object key
            // becomes the path. The key is inserted as given, without URL encoding, so it has to
            // be a valid URL path already.
            string requestURL = String.Format("http://{0}.{1}/{2}", this._bucketName, this._host, targetObject);
            HttpWebRequest request = null;
            Stream reqStream = null;
            try
            {

                request = (HttpWebRequest)HttpWebRequest.Create(requestURL);

                request.ContentLength = fs.Length;
                request.KeepAlive = false;
                // The Date header has to carry the time that was signed, which is why the date
                // string returned with the signature is parsed instead of taking the current
                // clock.
                request.Date = DateTime.Parse(signatureTime);
                request.Method = "PUT";
                request.ContentType = this.contentType;

                // The header value has the form 'OSS <access key id>:<signature>'. OSSAccessKeyId
                // is filled by get_OSSInfo or set directly, so one of those has to happen before
                // any upload.
                request.Headers.Add("Authorization:OSS " + this.OSSAccessKeyId + ":" + signature);
                reqStream = request.GetRequestStream();

                // The file is copied in 1 MiB blocks until Read returns 0; the last pass writes
                // zero bytes, which adds nothing to the body.
                int bufferLength = 1048576; //bytes
                byte[] buffer = new Byte[bufferLength];
                int bytesRead = 0;
                do
                {
                    bytesRead = fs.Read(buffer, 0, bufferLength);
                    reqStream.Write(buffer, 0, bytesRead);
                }
                while (bytesRead != 0);
            }
            catch (Exception e)
            {
                InfoLog.write("上传文件到阿里云出错: " + e.Message, true);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }

                if (reqStream != null)
                {
                    reqStream.Close();
                }

            }

            string Etag = "";
            HttpWebResponse res = null;
            try
            {
                res = request.GetResponse() as HttpWebResponse;
            }
            catch (WebException e)
            {
                // On an HTTP error status, the OSS error body is read into errMsg for the log.
                // When no response arrived at all, e.Response is null and the inner catch only
                // logs the failure.
                try
                {
                    Stream receiveStream0 = e.Response.GetResponseStream();
                    errMsg = this.get_httpResult(receiveStream0);
                }
                catch (Exception ex)
                {
                    InfoLog.write("web.GetResponse发生异常: " + ex.Message, true);
                }

                InfoLog.write("获取Etag异常: " + e.Message + "_info: " + errMsg, true);

                return false;
            }
            catch (Exception e)
            {
                InfoLog.write("web.GetResponse1发生异常: " + e.Message, true);
                return false;
            }

            try
            {
                Etag = res.Headers.Get("ETag");
                res.Close();

                if (Etag == "")
                {
                    return false;
                }
            }
            catch (Exception e)
            {

                InfoLog.write("ETag = res.Headers.Get发生异常: " + e.Message, true);
                return false;
            }

            return true;

        }


        /// <summary>
        /// Panel-driven single PUT. It signs and sends the file like the other overload, but it can
        /// also sign through the batch JSON endpoint. It reports connection state and byte progress
        /// on the panel, stops sending when the task leaves the executing status, and leaves short
        /// user-facing messages in errMsg. UDCount is reset to 0 when the response fails or has an
        /// empty ETag. Files over 1 GiB still go to the non-panel uploadLargeFile, which reports no
        /// progress.
        /// </summary>
        public bool uploadFile(ref UcTaskPanel panel, string localFile, string targetObject, ref string errMsg, string preSignature = "", string sigTime = "")
        {

            FileStream fs = null;
            //get file size
            try
            {
                fs = new FileStream(localFile, FileMode.Open, FileAccess.Read);
                if (fs.Length > 1073741824)
                {
                    fs.Close();
                    return this.uploadLargeFile(localFile, targetObject, ref errMsg);
                }
            }
            catch (Exception e)
            {
                // A file held by another process is recognised by the Chinese text of the
                // exception message, so that specific message only appears when the runtime
                // reports errors in that language. Any other failure gets the generic size-error
                // text.
                if (e.Message.IndexOf("正由另一进程使用，因此该进程无法访问此文件") != -1)
                {
                    errMsg = "文件正由另一进程使用，无法上传";
                }
                else
                {
                    errMsg = "文件大小信息获取异常";
                }
                InfoLog.write("uploadFile new filestream发生异常: " + e.Message, true);
                return false;
            }

            string policy_prefix = String.Format("PUT\n{0}\n{1}\n", "", this.contentType);// 0xa 空行
            string policy_suffix = String.Format("\n/{0}/{1}", this._bucketName, targetObject);// 0xa 空行

            string signatureTime = "";
            string signature = string.Empty;

            int result = 0;

            try
            {
                if (string.IsNullOrEmpty(preSignature))
                {
                    if (BatchSignature)
                    {
                        // The batch policy is a hand-built JSON-like string with unquoted keys and
                        // a trailing comma, listing one item. file_name is the key's last path
                        // segment, and key is '\n/bucket/key', the same canonical resource as
                        // policy_suffix. Values are concatenated without escaping, so object keys
                        // must not contain double quotes or backslashes.
                        string policy = "{method:\"PUT\n\napplication/octet-stream\n\",signature_list:[{file_name:\"" + targetObject.Substring(targetObject.LastIndexOf("/") + 1) + "\",key:\"\n/" + BucketName + "/" + targetObject + "\",}]}";
                        string infoReturn = string.Empty;
                        result = this.get_assign(policy, ref infoReturn, ref errMsg, true, false);
                        SignatureReturn signInfo = null;
                        // A failed batch call leaves infoReturn empty; GetSignatureInfos reports
                        // that as 1, which becomes result 4 here. On success, the loop copies
                        // signature and date from each returned item. With the single requested
                        // item those are the values used; with several, the last item wins.
                        if (GetSignatureInfos(infoReturn, ref signInfo) != 0)
                        {
                            result = 4;
                        }
                        else
                        {
                            foreach (Signature sign in signInfo.SignatureList)
                            {
                                signature = sign.SignatureDetail;
                                signatureTime = sign.Date_Time;
                            }
                        }
                    }
                    else
                    {
                        result = this.get_assign(policy_prefix, policy_suffix, ref signature, ref signatureTime, ref errMsg, false);
                    }

                    if (result != 0)
                    {
                        if (fs != null)
                        {
                            fs.Close();
                        }
                        InfoLog.write("获取签名失败: " + errMsg, true);
                        return false;
                    }
                }
                else
                {
                    signature = preSignature;
                    if (!string.IsNullOrEmpty(sigTime))
                    {
                        signatureTime = sigTime;
                    }
                    else
                    {
                        signatureTime = string.Format("{0:R}", DateTime.UtcNow);
                    }

                }

            }
            catch (Exception e)
            {
                if (fs != null)
                {
                    fs.Close();
                }
                InfoLog.write("get_assign发生异常: " + e.Message, true);
                return false;
            }


            string requestURL = String.Format("http://{0}.{1}/{2}", this._bucketName, this._host, targetObject);
            HttpWebRequest request = null;
            Stream reqStream = null;
            try
            {

                request = (HttpWebRequest)HttpWebRequest.Create(requestURL);

                request.ContentLength = fs.Length;
                request.KeepAlive = false;
                request.Date = DateTime.Parse(signatureTime);
                request.Method = "PUT";
                request.ContentType = this.contentType;

                request.Headers.Add("Authorization:OSS " + this.OSSAccessKeyId + ":" + signature);
                // A 30-second ReadWriteTimeout bounds how long a single write to the request
                // stream may stall before an exception ends the copy.
                request.ReadWriteTimeout = 30000;
                reqStream = request.GetRequestStream();

                // Marks the panel connected once the request stream is open. BeginInvoke runs the
                // message delegate asynchronously, so the upload thread does not wait for the
                // display update.
                panel.Connected = true;
                if (panel.deleUpdateConnMsg != null)
                {
                    panel.deleUpdateConnMsg.BeginInvoke("已建立连接……", null, null);
                }

                // 32 KiB blocks give finer progress steps than the 1 MiB blocks used elsewhere.
                // UDCount starts at 0 because this path always sends the file from its first byte.
                int bufferLength = 32768; //bytes
                byte[] buffer = new Byte[bufferLength];
                int bytesRead = 0;

                long readSum = 0;
                panel.UcTaskInfo.UDCount = 0;
                // The copy ends when Read returns 0, or as soon as the task status is no longer
                // ExecutingStatusId; a pause therefore leaves the body shorter than ContentLength.
                do
                {
                    bytesRead = fs.Read(buffer, 0, bufferLength);
                    readSum += bytesRead;
                    reqStream.Write(buffer, 0, bytesRead);
                    panel.UcTaskInfo.UDCount += (ulong)bytesRead;
                    EventWait.WaitOne(50);
                }
                while (bytesRead != 0 && panel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId);
            }
            catch (Exception ex)
            {
                errMsg = "上传文件到阿里云出错，详查日志！";
                InfoLog.write("上传文件到阿里云出错: " + ex.Message, true);
            }
            finally
            {
                // Closing sits in its own try because HttpWebRequest throws when a request stream
                // is closed before ContentLength bytes were written, and that exception must not
                // leave the method before the response check.
                try
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }

                    if (reqStream != null)
                    {
                        reqStream.Close();
                    }
                }
                catch
                {

                }
            }

            string Etag = "";
            HttpWebResponse res = null;
            try
            {
                res = request.GetResponse() as HttpWebResponse;
            }
            catch (WebException e)
            {
                try
                {
                    Stream receiveStream0 = e.Response.GetResponseStream();
                    string info = this.get_httpResult(receiveStream0);
                    InfoLog.write("上传文件到阿里云出错: " + info, true);
                    errMsg = "上传文件到阿里云出错，详查日志！";
                }
                catch (Exception ex)
                {
                    InfoLog.write("web.GetResponse发生异常: " + ex.Message, true);
                }

                InfoLog.write("获取Etag异常: " + e.Message + "_info: " + errMsg, true);
                // 服务器未接收,已发送的字节不算已上传
                panel.UcTaskInfo.UDCount = 0;
                return false;
            }
            catch (Exception e)
            {
                InfoLog.write("web.GetResponse1发生异常: " + e.Message, true);
                panel.UcTaskInfo.UDCount = 0;
                return false;
            }

            try
            {
                Etag = res.Headers.Get("ETag");
                res.Close();

                if (Etag == "")
                {
                    panel.UcTaskInfo.UDCount = 0;
                    return false;
                }
            }
            catch (Exception e)
            {

                InfoLog.write("ETag = res.Headers.Get发生异常: " + e.Message, true);
                return false;
            }

            return true;

        }

        /// <summary>
        /// Deserialises the batch signing service's JSON reply into SignatureReturn with
        /// DataContractJsonSerializer. It returns 1 for a null or empty string, 4 when
        /// deserialisation throws (setting signReturn to null), and 0 on success. The text is
        /// written through a StreamWriter, whose default encoding is UTF-8 without a byte-order
        /// mark, into a MemoryStream the serializer can read.
        /// </summary>
        public static int GetSignatureInfos(string json, ref SignatureReturn signReturn)
        {
            if (string.IsNullOrEmpty(json))
            {
                return 1;
            }

            int result = 0;
            MemoryStream m = new MemoryStream();

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(SignatureReturn));
            StreamWriter writer = new StreamWriter(m);

            try
            {
                InfoLog.write("获取服务器信息==>获取签名信息开始", true);
                writer.Write(json);
                writer.Flush();

                // Rewinding is required: after Flush the stream sits at its end, and ReadObject
                // would find no data.
                m.Position = 0;

                signReturn = (SignatureReturn)ser.ReadObject(m);

                InfoLog.write("获取服务器信息==>获取签名信息成功", true);
            }
            catch (Exception e)
            {
                signReturn = null;
                InfoLog.write("获取服务器信息：签名信息==>" + e.Message, true);
                result = 4;
            }

            return result;
        }

        /// <summary>
        /// Sequential multipart upload with no progress reporting or resume. It always starts a new
        /// upload id, sends 2 MiB parts in order, records each part's one-based number and ETag,
        /// and posts the list to complete. The three-failure budget is shared by the whole file and
        /// is not reset per part. Example: a 5 MiB file (5242880 bytes) gives ceil(5242880 /
        /// 2097152) = 3 parts, covering 0–2097151, 2097152–4194303 and 4194304–5242879.
        /// </summary>
        public bool uploadLargeFile(string localFile, string targetObject, ref string errMsg)
        {
            FileInfo fileInfo = new FileInfo(localFile);
            long fSize = fileInfo.Length;

            string tips = "";
            string uploadID = this.get_uploadID(targetObject, ref tips);
            if (uploadID == "")
            {
                errMsg = tips;
                return false;
            }

            long partSize = 2097152;

            //calc part number
            double a = System.Convert.ToDouble(fSize);
            double b = System.Convert.ToDouble(partSize);
            // Dividing as doubles and rounding up counts a final partial part as a whole one.
            int partNumber = System.Convert.ToInt32(Math.Ceiling(a / b));

            string ETag = "";
            XmlDocument d = new XmlDocument();
            d.LoadXml("<CompleteMultipartUpload/>");
            XmlNode root = d.SelectSingleNode("CompleteMultipartUpload");
            int max_try_num = 3;
            for (int i = 0; i < partNumber; i++)
            {
                // partSize is a long, so i * partSize is computed in 64 bits and offsets past 2
                // GiB do not overflow. Only the final part is clamped to the last byte.
                long startPos = i * partSize;
                long endPos = (i + 1) * partSize - 1;
                if (endPos > fSize - 1)
                {
                    endPos = fSize - 1;
                }

                tips = "";

                bool ret = this.uploadPart(localFile, targetObject, uploadID, i, startPos, endPos, ref ETag, ref tips);
                if (!ret)
                {
                    // Decrementing i makes the loop retry the same part on its next pass. After
                    // the third failure overall, the latest error is returned and the upload id is
                    // left open on the server without completion.
                    i--;
                    max_try_num--;
                    if (max_try_num == 0)
                    {
                        errMsg = tips;
                        return false;
                    }
                }
                else
                {
                    XmlNode el = d.CreateElement("Part");
                    XmlNode elPartNumber = d.CreateElement("PartNumber");
                    // Part numbers are one-based to match the partNumber query the part was sent
                    // with. Parts are appended in ascending order, which the completion request
                    // expects.
                    elPartNumber.InnerText = (i + 1).ToString();
                    XmlNode elETag = d.CreateElement("ETag");
                    elETag.InnerText = ETag;

                    el.AppendChild(elPartNumber);
                    el.AppendChild(elETag);

                    root.AppendChild(el);
                }
            }

            // The document is saved with indentation through an XmlTextWriter into a MemoryStream
            // and read back as UTF-8 text, producing the request body for completeUpload.
            MemoryStream ms = new MemoryStream();
            XmlTextWriter xtw = new XmlTextWriter(ms, Encoding.UTF8);
            xtw.Formatting = System.Xml.Formatting.Indented;
            d.Save(xtw);

            StreamReader sr = new StreamReader(ms, Encoding.UTF8);
            ms.Position = 0;
            string uploadXml = sr.ReadToEnd();
            sr.Close();
            ms.Close();

            tips = "";
            // The ETag that completeUpload returns is discarded; success here is judged only by
            // whether it left a message in tips.
            this.completeUpload(targetObject, uploadID, fSize, uploadXml, ref tips);

            if (tips != "")
            {
                errMsg = tips;
                return false;
            }

            return true;
        }


        /// <summary>
        /// Resumable, sequential multipart upload for a task panel. When the caller has restored
        /// PreUploadID, UploadedPartNumber and UploadedPartXml, it continues that upload from the
        /// next part; otherwise it starts a new one. It sends 5 MiB parts one at a time, and after
        /// each accepted part it advances UploadedPartNumber and reports the part through
        /// UpdateTaskInfo and DeleUpdateOssUploadInfo. The completion request is sent only when
        /// every part is done and the task is still executing; a pause makes it return true with
        /// the upload left open.
        /// </summary>
        public bool uploadLargeFile(ref UcTaskPanel panel, ref string errMsg)
        {
            long fSize = FileUtil.GetFileSize(panel.UcTaskInfo.LocalFile, ref errMsg);

            // A size of -1 means the file size could not be read; errMsg is returned as
            // GetFileSize left it.
            if (fSize==-1)
            {
                return false;
            }

            string tips = "";

            string fTarget = panel.UcTaskInfo.RemoteFile;

            if (fTarget.StartsWith("http://"))
            {
                fTarget = fTarget.Substring("http://".Length);
            }

            int pos = 0;

            if ((pos = fTarget.IndexOf("/")) == -1)
            {
                throw new Exception("无效的上传路径");
            }

            fTarget = fTarget.Substring(pos + 1);

            string uploadID = string.Empty;

            // A stored PreUploadID continues the earlier multipart upload; otherwise a new one is
            // started. An empty id from get_uploadID means initiation failed, and tips holds the
            // reason.
            if (string.IsNullOrEmpty(PreUploadID))
            {
                uploadID = this.get_uploadID(fTarget, ref tips);
            }
            else
            {
                uploadID = PreUploadID;
            }

            if (uploadID == "")
            {
                errMsg = tips;
                return false;
            }

            // With 5 MiB parts, UploadedPartNumber = 3 restores progress to 3 × 5242880 = 15728640
            // bytes and restarts the loop at index 3, which is sent as part number 4.
            long partSize = 5 * 1024 * 1024;

            //calc part number
            double a = System.Convert.ToDouble(fSize);

            // An existing UDTotal is kept, so a resumed task keeps the total it was created with.
            if (panel.UcTaskInfo.UDTotal == 0)
            {
                panel.UcTaskInfo.UDTotal = System.Convert.ToUInt64(fSize);
            }

            double b = System.Convert.ToDouble(partSize);
            int partNumber = System.Convert.ToInt32(Math.Ceiling(a / b));

            string ETag = "";
            XmlDocument d = new XmlDocument();
            // UploadedPartXml has to be a CompleteMultipartUpload document that already lists the
            // parts sent before, because new Part elements are appended to it and the whole list
            // is posted on completion.
            if (string.IsNullOrEmpty(this.UploadedPartXml))
            {
                d.LoadXml("<CompleteMultipartUpload/>");
            }
            else
            {
                d.LoadXml(this.UploadedPartXml);
            }

            XmlNode root = d.SelectSingleNode("CompleteMultipartUpload");

            int max_try_num = 3;

            if (this.UploadedPartNumber != 0)
            {
                // Restored progress assumes each earlier part was a full 5 MiB, which holds for
                // every part except the last.
                panel.UcTaskInfo.UDCount = System.Convert.ToUInt64(this.UploadedPartNumber * partSize);
            }

            if (panel.deleUpdateConnMsg != null)
            {
                panel.deleUpdateConnMsg.BeginInvoke("准备建立连接……", null, null);
            }

            int i = this.UploadedPartNumber;
            // The status is checked before each part, so a pause ends the loop between parts. A
            // part that fails because of the pause spends no retry: the status is no longer
            // executing, so neither branch below runs.
            for (; i < partNumber && panel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId; i++)
            {
                long startPos = i * partSize;

                long endPos = (i + 1) * partSize - 1;
                if (endPos > fSize - 1)
                {
                    endPos = fSize - 1;
                }

                tips = "";

                bool ret = this.uploadPart(ref panel, fTarget, uploadID, i, startPos, endPos, ref ETag, ref tips);
                if (!ret && panel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId)
                {
                    i--;
                    max_try_num--;
                    if (max_try_num == 0)
                    {
                        errMsg = tips;
                        return false;
                    }
                }
                else if (ret)
                {
                    // UploadedPartNumber counts the parts finished in order. The retry budget is
                    // restored here, so each part gets three attempts.
                    this.UploadedPartNumber = i + 1;
                    max_try_num = 3;

                    this.UpdateTaskInfo(panel.UcTaskInfo);
                    this.DeleUpdateOssUploadInfo(panel.UcTaskInfo.TaskFileUniqueId, i + 1, ETag, uploadID);

                    XmlNode el = d.CreateElement("Part");
                    XmlNode elPartNumber = d.CreateElement("PartNumber");
                    elPartNumber.InnerText = (i + 1).ToString();
                    XmlNode elETag = d.CreateElement("ETag");
                    elETag.InnerText = ETag;

                    el.AppendChild(elPartNumber);
                    el.AppendChild(elETag);

                    root.AppendChild(el);
                }
            }

            // Completion requires both an executing task and a loop that ran to partNumber.
            // Otherwise the method returns true, and the open upload can be resumed later with the
            // same id.
            if (panel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId && i == partNumber)
            {
                MemoryStream ms = new MemoryStream();
                XmlTextWriter xtw = new XmlTextWriter(ms, Encoding.UTF8);
                xtw.Formatting = System.Xml.Formatting.Indented;
                d.Save(xtw);

                StreamReader sr = new StreamReader(ms, Encoding.UTF8);
                ms.Position = 0;
                string uploadXml = sr.ReadToEnd();
                sr.Close();
                ms.Close();

                tips = "";
                this.completeUpload(fTarget, uploadID, fSize, uploadXml, ref tips);

                if (tips != "")
                {
                    errMsg = tips;
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Starts a multipart upload with a signed POST to '&lt;key&gt;?uploads' and returns the
        /// UploadId text from the InitiateMultipartUploadResult reply. It returns an empty string
        /// when signing or the request fails, and puts the OSS error body in errMsg for HTTP
        /// errors. It only uses the single-signature endpoint.
        /// </summary>
        public string get_uploadIDEx(string targetObject, ref string errMsg)
        {
            string strReturn = "";

            string ossInfo = "uploads";

            string requestURL = String.Format("http://{0}.{1}/{2}?{3}", this._bucketName, this._host, targetObject, ossInfo);

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(requestURL);

            request.KeepAlive = false;
            request.Method = "POST";
            request.ContentType = this.contentType;

            string policy_prefix = "POST\n\napplication/octet-stream\n";
            // The 'uploads' subresource is part of the canonical resource, so it appears in the
            // signed suffix as well as in the URL; the prefix is the usual verb, empty Content-MD5
            // and fixed content type.
            string policy_suffix = String.Format("\n/{0}/{1}?uploads", this._bucketName, targetObject);

            string signatureTime = "";
            string signature = string.Empty;

            int result = this.get_assign(policy_prefix, policy_suffix, ref signature, ref signatureTime, ref errMsg, false);

            if (result != 0)
            {
                return string.Empty;
            }

            request.Date = DateTime.Parse(signatureTime);
            request.Headers.Add("Authorization:OSS " + this.OSSAccessKeyId + ":" + signature);

            HttpWebResponse response = null;

            try
            {
                response = request.GetResponse() as HttpWebResponse;
            }
            catch (WebException e)
            {
                if (e.Response != null)
                {
                    Stream receiveStream0 = e.Response.GetResponseStream();
                    string result0 = this.get_httpResult(receiveStream0);

                    errMsg = result0;
                }
                return "";
            }

            Stream receiveStream = response.GetResponseStream();
            string result1 = this.get_httpResult(receiveStream);

            response.Close();

            // The UploadId is taken from the first matching node. A reply that is not XML makes
            // LoadXml throw to the caller.
            strReturn = getTextFromXml(result1, "//InitiateMultipartUploadResult/UploadId");

            return strReturn;
        }


        /// <summary>
        /// Same initiation as get_uploadIDEx, but it can sign through the batch endpoint and
        /// replaces OSS error bodies with short user-facing messages. An empty return means no
        /// upload id was obtained; the multipart methods treat it as failure and return errMsg.
        /// </summary>
        public string get_uploadID(string targetObject, ref string errMsg)
        {
            string strReturn = "";

            string ossInfo = "uploads";

            string requestURL = String.Format("http://{0}.{1}/{2}?{3}", this._bucketName, this._host, targetObject, ossInfo);

            // DefaultConnectionLimit is process-wide, so raising it to 50 here affects every later
            // HttpWebRequest in the process. GC.Collect forces a full collection on each call.
            ServicePointManager.DefaultConnectionLimit = 50;
            GC.Collect();

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(requestURL);

            request.KeepAlive = false;
            request.Method = "POST";
            request.ContentType = this.contentType;

            string policy_prefix = "POST\n\napplication/octet-stream\n";
            string policy_suffix = String.Format("\n/{0}/{1}?uploads", this._bucketName, targetObject);

            string signatureTime = "";
            string signature = string.Empty;

            int result = -1;

            if (BatchSignature)
            {
                // The batch key carries '?uploads', so the service signs the same canonical
                // resource that the non-batch suffix describes.
                string policy = "{method:\"POST\n\napplication/octet-stream\n\",signature_list:[{file_name:\"" + targetObject.Substring(targetObject.LastIndexOf("/") + 1) + "\",key:\"\n/" + BucketName + "/" + targetObject + "?uploads\",}]}";
                string infoReturn = string.Empty;
                result = this.get_assign(policy, ref infoReturn, ref errMsg, true, false);
                SignatureReturn signInfo = null;
                if (GetSignatureInfos(infoReturn, ref signInfo) != 0)
                {
                    result = 4;
                }
                else
                {
                    foreach (Signature sign in signInfo.SignatureList)
                    {
                        signature = sign.SignatureDetail;
                        signatureTime = sign.Date_Time;
                    }
                }
            }
            else
            {
                result = this.get_assign(policy_prefix, policy_suffix, ref signature, ref signatureTime, ref errMsg, false);
            }

            if (result != 0)
            {
                return string.Empty;
            }

            // DateTime.Parse sits outside any try here, so a missing or unparsable date from the
            // signing reply throws to the caller instead of returning an empty id.
            request.Date = DateTime.Parse(signatureTime);
            // 没有请求体: 写明长度0(Mono不会自行发送Content-Length)
            request.ContentLength = 0;
            request.Headers.Add("Authorization:OSS " + this.OSSAccessKeyId + ":" + signature);

            HttpWebResponse response = null;

            try
            {
                response = request.GetResponse() as HttpWebResponse;
            }
            catch (WebException e)
            {
                // Any error response, or a failure without a response, is reduced to a fixed
                // user-facing message and an empty id.
                try
                {
                    Stream receiveStream0 = e.Response.GetResponseStream();
                    string result0 = this.get_httpResult(receiveStream0);
                    errMsg = "服务器数据信息异常";
                    InfoLog.write("签名url: " + requestURL, true);
                }
                catch (Exception)
                {
                    errMsg = "文件上传信息获取异常！";
                }

                return "";
            }

            Stream receiveStream = response.GetResponseStream();
            string result1 = this.get_httpResult(receiveStream);

            response.Close();

            strReturn = getTextFromXml(result1, "//InitiateMultipartUploadResult/UploadId");

            return strReturn;
        }

        //upload part file to oss
        public bool uploadPartEx(string localFile, string targetObject, string uploadID, int partNum, long startPos, long endPos, ref string ETag, ref string errMsg)
        {
            // The range header name starts with 'x-oss-', so under the OSS signing scheme it is a
            // canonicalized header placed between the Date line and the resource. It is therefore
            // both signed in the suffix and sent as a request header.
            string rangeHeader = string.Format("x-oss-copy-source-range:bytes={0}-{1}", startPos, endPos);

            string policy_prefix = String.Format("PUT\n{0}\n{1}\n", "", this.contentType);
            string policy_suffix = String.Format("\n{0}\n/{1}/{2}?partNumber={3}&uploadId={4}", rangeHeader, this._bucketName, targetObject, partNum + 1, uploadID);

            string signatureTime = "";
            string signature = string.Empty;

            int result = this.get_assign(policy_prefix, policy_suffix, ref signature, ref signatureTime, ref errMsg, false);

            if (result != 0)
            {
                return false;
            }


            // partNum is zero-based in the code and sent as partNum + 1 because part numbers start
            // at 1; the same number has to appear in the signed suffix.
            string requestURL = String.Format("http://{0}.{1}/{2}?partNumber={3}&uploadId={4}", this._bucketName, this._host, targetObject, partNum + 1, uploadID);

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(requestURL);

            request.KeepAlive = false;
            request.Method = "PUT";
            request.ContentType = this.contentType;

            request.Date = DateTime.Parse(signatureTime);
            request.Headers.Add(rangeHeader);
            request.Headers.Add("Authorization:OSS " + this.OSSAccessKeyId + ":" + signature);

            Stream reqStream = request.GetRequestStream();
            FileStream fs = new FileStream(localFile, FileMode.Open, FileAccess.Read);

            int bufferLength = 1048576; //bytes
            byte[] buffer = new Byte[bufferLength];

            // Reads 1 MiB blocks from startPos and trims the block that crosses endPos. With
            // startPos 0 and endPos 2097151, the second read ends at 2097152 and is trimmed to
            // 2097151 − (2097152 − 1048576) + 1 = 1048576 bytes. The third read lies wholly past
            // endPos and trims to 0, which ends the loop, since only a full block repeats it.
            fs.Position = startPos;
            long bytesRead = 0;
            do
            {
                bytesRead = fs.Read(buffer, 0, bufferLength);
                if (fs.Position > endPos)
                {
                    bytesRead = endPos - (fs.Position - bytesRead) + 1;
                }
                reqStream.Write(buffer, 0, (int)bytesRead);

            }
            while (bytesRead >= bufferLength);

            fs.Close();
            reqStream.Close();

            HttpWebResponse res = null;
            try
            {
                res = request.GetResponse() as HttpWebResponse;
            }
            catch (WebException e)
            {
                if (e.Response != null)
                {
                    Stream receiveStream0 = e.Response.GetResponseStream();
                    errMsg = this.get_httpResult(receiveStream0);
                }
                return false;
            }

            // This ETag is the value the completion list needs for this part number.
            ETag = res.Headers.Get("ETag");
            res.Close();

            if (ETag == "")
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// 上传部分文件
        /// </summary>
        public bool uploadPart(ref UcTaskPanel panel, string targetObject, string uploadID, int partNum, long startPos, long endPos, ref string ETag, ref string errMsg)
        {
            // Panel part upload used by the sequential resumable path. It signs the range and
            // sends it in 1 MiB blocks, pausing briefly after each block and adding the sent bytes
            // to UDCount as it goes. When the part is cut short or rejected, it takes those bytes
            // off UDCount again.
            string rangeHeader = string.Format("x-oss-copy-source-range:bytes={0}-{1}", startPos, endPos);

            string policy_prefix = String.Format("PUT\n{0}\n{1}\n", "", this.contentType);
            string policy_suffix = String.Format("\n{0}\n/{1}/{2}?partNumber={3}&uploadId={4}", rangeHeader, this._bucketName, targetObject, partNum + 1, uploadID);

            string signatureTime = "";
            string signature = string.Empty;

            int result = this.get_assign(policy_prefix, policy_suffix, ref signature, ref signatureTime, ref errMsg, false);

            // Signing failures become short user-facing messages. Name-resolution failures are
            // recognised by the Chinese text of the exception message.
            if (result != 0)
            {
                if (errMsg.IndexOf("未能解析此远程名称") != -1)
                {
                    errMsg = "请检查网络状况";
                }
                else
                {
                    errMsg = "文件签名失败";
                }
                return false;
            }


            string requestURL = String.Format("http://{0}.{1}/{2}?partNumber={3}&uploadId={4}", this._bucketName, this._host, targetObject, partNum + 1, uploadID);

            HttpWebRequest request = null;

            Stream reqStream = null;
            FileStream fs = null;

            // eventToSignal is local and nothing sets it, so WaitOne(249) is a fixed pause of
            // about a quarter second after each full block. This holds one part to roughly 1 MiB
            // per 249 ms, about 4 MiB/s.
            ManualResetEvent eventToSignal = new ManualResetEvent(false);

            // readSum is this part's share of UDCount. countRolledBack makes sure that share is
            // subtracted at most once across the catch and the two checks below.
            long readSum = 0;

            bool countRolledBack = false;
            try
            {
                request = (HttpWebRequest)HttpWebRequest.Create(requestURL);

                request.KeepAlive = false;
                request.Method = "PUT";
                request.ContentType = this.contentType;

                request.Date = DateTime.Parse(signatureTime);
                request.Headers.Add(rangeHeader);
                request.Headers.Add("Authorization:OSS " + this.OSSAccessKeyId + ":" + signature);

                reqStream = request.GetRequestStream();

                // Connected is set by whichever part first opens a stream, so the connection
                // message is shown once per task.
                if (!panel.Connected)
                {
                    panel.Connected = true;
                    if (panel.deleUpdateConnMsg != null)
                    {
                        panel.deleUpdateConnMsg.BeginInvoke("已建立连接……", null, null);
                    }
                }

                fs = new FileStream(panel.UcTaskInfo.LocalFile, FileMode.Open, FileAccess.Read);

                int bufferLength = 1048576; //bytes
                byte[] buffer = new Byte[bufferLength];


                fs.Position = startPos;
                long bytesRead = 0;
                // No block is trimmed: the loop ends after a short read or once the position
                // passes endPos. Every part boundary other than the end of the file therefore has
                // to lie a whole number of 1 MiB blocks from startPos, as 5 MiB parts do. A 5 MiB
                // part is five full reads, the fifth ending at endPos + 1. A status change also
                // stops the loop, leaving the part short.
                do
                {
                    bytesRead = fs.Read(buffer, 0, bufferLength);
                    readSum += bytesRead;

                    reqStream.Write(buffer, 0, (int)bytesRead);
                    panel.UcTaskInfo.UDCount += (ulong)bytesRead;
                    if (bytesRead < bufferLength || fs.Position > endPos)
                    {
                        break;
                    }

                    eventToSignal.WaitOne(249);
                }
                while (panel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId);
            }
            catch (System.Net.WebException ex)
            {
                // A network error while sending removes this part's bytes from UDCount at once.
                if (!countRolledBack)
                {
                    panel.UcTaskInfo.UDCount -= (ulong)readSum;
                    countRolledBack = true;
                }
                InfoLog.write("上传文件: " + ex.Message, true);
                errMsg = "网络异常,请稍后重试";
            }
            catch (Exception ex)
            {
                // Any other exception is sorted by whether its message names the local file, which
                // is taken to mean the file is in use. Its byte count is removed by the length
                // check below instead.
                if (ex.Message.IndexOf(panel.UcTaskInfo.LocalFile) != -1)
                {
                    errMsg = "文件被占用，请关闭后重试";
                }
                else
                {
                    errMsg = "文件读写异常，请稍后重试";
                }
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }

                if (reqStream != null)
                {
                    reqStream.Close();
                }
            }

            // 分片未完整写入(暂停或读写异常)时不提交,以免残缺的分片被记为已上传
            if (readSum != endPos - startPos + 1)
            {
                if (!countRolledBack)
                {
                    panel.UcTaskInfo.UDCount -= (ulong)readSum;
                }
                // Abort drops the request together with its incomplete body, so nothing is stored
                // under this part number.
                request.Abort();
                return false;
            }

            HttpWebResponse res = null;
            try
            {
                res = request.GetResponse() as HttpWebResponse;
            }
            catch (WebException e)
            {
                try
                {
                    // A rejected part also has its bytes removed. e.Response is null when no
                    // response arrived, and the empty catch absorbs that case.
                    if (!countRolledBack)
                    {
                        panel.UcTaskInfo.UDCount -= (ulong)readSum;

                        countRolledBack = true;
                    }
                    Stream receiveStream0 = e.Response.GetResponseStream();
                    string info = this.get_httpResult(receiveStream0);
                    InfoLog.write(info, true);
                }
                catch (Exception)
                {

                }

                errMsg = "网络异常,请稍后重试";


                return false;
            }

            ETag = res.Headers.Get("ETag");
            res.Close();

            if (ETag == "")
            {
                errMsg = "服务器返回异常,ETag为空";
                return false;
            }

            return true;

        }

        /// <summary>
        /// Part upload for the non-panel multipart path. It signs and sends one byte range and
        /// returns its ETag. Any exception thrown inside is logged and turned into false, so the
        /// caller's retry count covers every kind of failure. The copy loop writes whole 1 MiB
        /// blocks and stops after the block that passes endPos, so it relies on 2 MiB boundaries
        /// lying two blocks apart and on the last part ending at the end of the file.
        /// </summary>
        public bool uploadPart(string localFile, string targetObject, string uploadID, int partNum, long startPos, long endPos, ref string ETag, ref string errMsg)
        {
            try
            {
                string rangeHeader = string.Format("x-oss-copy-source-range:bytes={0}-{1}", startPos, endPos);

                string policy_prefix = String.Format("PUT\n{0}\n{1}\n", "", this.contentType);
                string policy_suffix = String.Format("\n{0}\n/{1}/{2}?partNumber={3}&uploadId={4}", rangeHeader, this._bucketName, targetObject, partNum + 1, uploadID);

                string signatureTime = "";
                string signature = string.Empty;

                int result = this.get_assign(policy_prefix, policy_suffix, ref signature, ref signatureTime, ref errMsg, false);

                if (result != 0)
                {
                    return false;
                }

                string requestURL = String.Format("http://{0}.{1}/{2}?partNumber={3}&uploadId={4}", this._bucketName, this._host, targetObject, partNum + 1, uploadID);

                // The same process-wide connection limit and forced collection as in get_uploadID,
                // applied before every part request.
                ServicePointManager.DefaultConnectionLimit = 50;
                GC.Collect();

                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(requestURL);

                request.KeepAlive = false;
                request.Method = "PUT";
                request.ContentType = this.contentType;

                request.Date = DateTime.Parse(signatureTime);
                request.Headers.Add(rangeHeader);
                request.Headers.Add("Authorization:OSS " + this.OSSAccessKeyId + ":" + signature);

                Stream reqStream = request.GetRequestStream();
                FileStream fs = new FileStream(localFile, FileMode.Open, FileAccess.Read);
                int bufferLength = 1048576; //bytes
                byte[] buffer = new Byte[bufferLength];

                fs.Position = startPos;
                long bytesRead = 0;
                do
                {

                    bytesRead = fs.Read(buffer, 0, bufferLength);
                    if (fs.Position > endPos)
                    {
                        // The block that moves the position past endPos is still written whole.
                        // For the final part that block ends with the file; for the others the
                        // position lands exactly on endPos + 1.
                        reqStream.Write(buffer, 0, (int)bytesRead);
                        break;
                    }
                    reqStream.Write(buffer, 0, (int)bytesRead);
                }
                while (true);

                fs.Close();
                reqStream.Close();

                HttpWebResponse res;
                try
                {
                    res = request.GetResponse() as HttpWebResponse;

                }
                catch (WebException e)
                {
                    InfoLog.write("uploadPart发生异常: " + e.Message, true);
                    errMsg = "web.GetResponse失败";
                    return false;
                }

                ETag = res.Headers.Get("ETag");
                res.Close();

                if (ETag == "")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                InfoLog.write("uploadPartex发生异常: " + e.Message, true);
            }
            return false;
        }

        /// <summary>
        /// Posts the completion list to '&lt;key&gt;?uploadId=&lt;id&gt;' with a signed POST. It
        /// returns the ETag read from a CopyPartResult element, an empty string when the reply has
        /// none or signing fails, and null when the server answers with an error. Callers judge
        /// success by errMsg, which is set on signing failure, on a failure while sending the body
        /// and on an error response.
        /// </summary>
        public string completeUpload(string targetObject, string uploadID, long fSize, string uploadXml, ref string errMsg)
        {
            string policy_prefix = String.Format("POST\n{0}\n{1}\n", "", this.contentType);
            // The canonical resource carries the uploadId subresource, which identifies the upload
            // being completed.
            string policy_suffix = String.Format("\n/{0}/{1}?uploadId={2}", this._bucketName, targetObject, uploadID);

            string signatureTime = "";
            string signature = string.Empty;

            int result = -1;

            if (BatchSignature)
            {
                // Here the batch key is policy_suffix itself, leading newline included.
                string policy = "{method:\"POST\n\napplication/octet-stream\n\",signature_list:[{file_name:\"" + targetObject.Substring(targetObject.LastIndexOf("/") + 1) + "\",key:\"" + policy_suffix + "\",}]}";
                string infoReturn = string.Empty;
                result = this.get_assign(policy, ref infoReturn, ref errMsg, true, false);
                SignatureReturn signInfo = null;
                if (GetSignatureInfos(infoReturn, ref signInfo) != 0)
                {
                    result = 4;
                }
                else
                {
                    foreach (Signature sign in signInfo.SignatureList)
                    {
                        signature = sign.SignatureDetail;
                        signatureTime = sign.Date_Time;
                    }
                }
            }
            else
            {
                result = this.get_assign(policy_prefix, policy_suffix, ref signature, ref signatureTime, ref errMsg, false);
            }
            if (result != 0)
            {
                errMsg = "文件签名失败";
                return string.Empty;
            }

            string requestURL = String.Format("http://{0}.{1}/{2}?&uploadId={3}", this._bucketName, this._host, targetObject, uploadID);

            HttpWebRequest request = null;
            Stream reqStream = null;
            try
            {
                request = (HttpWebRequest)HttpWebRequest.Create(requestURL);

                // The 30-second Timeout covers GetRequestStream and GetResponse for this request.
                request.Timeout = 30000;
                request.UserAgent = "User-Agent: Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)";
                request.Accept = "*/*";

                request.KeepAlive = false;
                request.Date = DateTime.Parse(signatureTime);
                request.Method = "POST";
                request.ContentType = this.contentType;

                request.Headers.Add("Authorization:OSS " + this.OSSAccessKeyId + ":" + signature);

                // A null Proxy sends the request directly, bypassing any system proxy.
                request.Proxy = null;

                ServicePointManager.DefaultConnectionLimit = 50;


                // Encoding.Default is the system ANSI code page on .NET Framework. The body holds
                // only element names, part numbers and ETags, which are ASCII, so the bytes equal
                // the UTF-8 text. ContentLength is taken from the encoded bytes, not from the
                // string length.
                byte[] uploadBytes = System.Text.Encoding.Default.GetBytes(uploadXml);
                request.ContentLength = uploadBytes.Length;
                reqStream = request.GetRequestStream();
                reqStream.Write(uploadBytes, 0, uploadBytes.Length);
            }
            catch (System.Net.WebException)
            {
                errMsg = "网络异常,请稍后重试";
            }
            catch (Exception)
            {
                errMsg = "服务器异常,请稍后重试";
            }
            finally
            {
                if (reqStream != null)
                {
                    reqStream.Close();
                }
            }

            HttpWebResponse res = null;
            try
            {
                res = request.GetResponse() as HttpWebResponse;
            }
            catch (WebException e)
            {
                if (e.Response != null)
                {
                    Stream receiveStream0 = e.Response.GetResponseStream();
                    string info = this.get_httpResult(receiveStream0);
                    InfoLog.write(info, true);
                }
                errMsg = "网络异常,请稍后重试";
                return null;
            }

            Stream receiveStream = res.GetResponseStream();
            string result1 = this.get_httpResult(receiveStream);

            res.Close();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result1);

            string ETag = "";
            // The ETag is read from the first CopyPartResult node of the reply.
            XmlNodeList nodeList = doc.SelectNodes("//CopyPartResult");
            if (nodeList.Count > 0)
            {
                XmlNode node = nodeList[0];

                XmlNode contentNode = node.SelectSingleNode("ETag");

                ETag = contentNode.InnerText;
            }
            else
            {
                return "";
            }
            return ETag;
        }


        /// <summary>
        /// Returns the inner text of the first node matching the XPath, or an empty string when
        /// none match. Malformed XML throws from LoadXml to the caller.
        /// </summary>
        private String getTextFromXml(String xmlStr, string nodePath)
        {
            String text = "";
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlStr);

            XmlNodeList nodeList = doc.SelectNodes(nodePath);

            if (nodeList.Count > 0)
            {
                XmlNode node = nodeList[0];
                text = node.InnerText;
            }
            else
            {
                return "";
            }

            return text;
        }

        /// <summary>
        /// Reads the whole body as UTF-8 in 256-character blocks, then closes the reader, which
        /// also closes the response stream. get_OSSInfo and the form-based get_assign overloads
        /// read the body through it but take their data from headers.
        /// </summary>
        private String get_httpResult(Stream receiveStream)
        {

            Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
            StreamReader readStream = new StreamReader(receiveStream, encode);
            char[] read = new Char[256];
            int count = readStream.Read(read, 0, 256);
            string content = "";
            while (count > 0)
            {
                String str = new String(read, 0, count);
                content += str;
                count = readStream.Read(read, 0, 256);

            }

            readStream.Close();
            return content;
        }

        /// <summary>
        /// Installed as the process-wide certificate callback before HTTPS calls. It accepts a
        /// certificate only when the framework's own validation reported no policy errors.
        /// </summary>
        private static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {

            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// 获取签名请求
        /// </summary>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public int get_OSSInfo(ref string errMsg, int nType)
        {

            // Fetches account settings from OssInfoURL with the session cookie: the access key id
            // from the 'ID' response header, and a comma-separated bucket list from 'bucket', from
            // which nType picks the bucket by zero-based index. Returns 0 on success and -1 when
            // the list is missing, nType is out of range or the request fails, appending the
            // exception text to errMsg. Example: 'b0,b1' with nType 1 sets BucketName to 'b1';
            // nType 2 returns -1.
            int result = 0;

            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream receiveStream = null;
            string bucketInfo = string.Empty;
            string[] arrayBucket = null;

            try
            {
                if (this.OssInfoURL.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    // Assigning the callback replaces any earlier one for the whole process, on
                    // every HTTPS call.
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

                    request = HttpWebRequest.Create(this.OssInfoURL) as HttpWebRequest;

                    // HTTPS requests in this class are sent as HTTP/1.0.
                    request.ProtocolVersion = System.Net.HttpVersion.Version10;
                }
                else
                {
                    request = HttpWebRequest.Create(this.OssInfoURL) as HttpWebRequest;
                }

                request.KeepAlive = false;
                request.Method = "GET";
                request.Proxy = null;


                request.Headers.Add("Cookie", this.CookieInfo);
                response = request.GetResponse() as HttpWebResponse;

                receiveStream = response.GetResponseStream();
                this.get_httpResult(receiveStream);

                // The key id is stored before the bucket list is checked, so it stays set even
                // when the method returns -1.
                this.OSSAccessKeyId = response.Headers["ID"];
                bucketInfo = response.Headers["bucket"];
                if (!string.IsNullOrEmpty(bucketInfo))
                {
                    arrayBucket = bucketInfo.Split(new char[] { ',' });

                    if ((nType) < 0 || (nType > (arrayBucket.Length - 1)))
                    {
                        result = -1;
                    }
                    else
                    {
                        BucketName = arrayBucket[nType];
                    }
                }
                else
                {
                    result = -1;
                }
            }
            catch (Exception e)
            {
                errMsg = errMsg + e.Message;
                result = -1;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
            return result;
        }


        /// <summary>
        /// Older signing call that returns the signature directly and the date through
        /// signatureTime. It posts no cookie and sends both policy parts unencoded. It logs
        /// failures and returns the Signature header it read, or an empty string when the request
        /// failed.
        /// </summary>
        private string get_assign(string policy_head, string policy_foot, ref string signatureTime, bool isUtf8 = false)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream reqStream = null;
            Stream receiveStream = null;
            string signature = string.Empty;
            string policy = "policy_pre=" + policy_head + "&policy_next=" + policy_foot;
            try
            {


                if (this.SignatureURL.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

                    request = HttpWebRequest.Create(this.SignatureURL) as HttpWebRequest;

                    request.ProtocolVersion = System.Net.HttpVersion.Version10;


                }
                else
                {
                    request = HttpWebRequest.Create(this.SignatureURL) as HttpWebRequest;
                }

                request.KeepAlive = false;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";

                reqStream = request.GetRequestStream();
                byte[] data = System.Text.Encoding.UTF8.GetBytes(policy);
                reqStream.Write(data, 0, data.Length);

                response = request.GetResponse() as HttpWebResponse;

                receiveStream = response.GetResponseStream();
                this.get_httpResult(receiveStream);

                signature = response.Headers["Signature"];
                signatureTime = response.Headers["DateTime"];



            }
            catch (WebException e)
            {
                InfoLog.write("get_assign发生异常: " + e.Message, true);
            }
            catch (Exception e)
            {
                InfoLog.write("get_assign发生异常: " + e.Message, true);
            }
            finally
            {
                if (reqStream != null)
                {
                    reqStream.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
            }

            return signature;
        }

        /// <summary>
        /// Variant of the main form-based get_assign that does not URL-encode policy_foot and skips
        /// the connection-limit and GC steps. It returns 0 or 4 and puts the exception text in
        /// errMsg.
        /// </summary>
        private int get_assignEx(string policy_head, string policy_foot, ref string signature, ref string signatureTime, ref string errMsg, bool isUtf8 = false)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream reqStream = null;
            Stream receiveStream = null;
            GZipStream swr = null;
            StreamReader reader = null;
            string policy = "policy_pre=" + policy_head + "&policy_next=" + policy_foot;
            signature = string.Empty;
            int result = 0;
            string resultInfo = string.Empty;

            try
            {
                if (this.SignatureURL.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

                    request = HttpWebRequest.Create(this.SignatureURL) as HttpWebRequest;

                    request.ProtocolVersion = System.Net.HttpVersion.Version10;
                }
                else
                {
                    request = HttpWebRequest.Create(this.SignatureURL) as HttpWebRequest;
                }

                request.KeepAlive = false;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Headers.Add("Cookie", this.CookieInfo);

                reqStream = request.GetRequestStream();

                byte[] data = System.Text.Encoding.UTF8.GetBytes(policy);
                reqStream.Write(data, 0, data.Length);

                response = request.GetResponse() as HttpWebResponse;

                receiveStream = response.GetResponseStream();
                resultInfo = this.get_httpResult(receiveStream);

                signature = response.Headers["Signature"];
                signatureTime = response.Headers["DateTime"];
            }
            catch (WebException e)
            {
                errMsg = e.Message;
                result = 4;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                result = 4;
            }
            finally
            {
                if (reqStream != null)
                {
                    reqStream.Close();
                }

                if (response != null)
                {
                    response.Close();
                }

                if (reader != null)
                {
                    reader.Close();
                }

                if (swr != null)
                {
                    swr.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Computes a signature locally: HMAC-SHA1 of the policy, keyed with the secret's bytes in
        /// the system code page, returned as Base64. With isUtf8 false, the policy is encoded in
        /// the system code page and then converted as if those bytes were ASCII, so any byte above
        /// 127 becomes '?'. The line-break option never takes effect, since a 20-byte digest
        /// encodes to 28 characters, under the 76-character line length.
        /// </summary>
        public string get_assignlocal(string secret_access_key, string policy, bool isUtf8 = false)
        {
            HMACSHA1 hmacsha1 = new HMACSHA1();
            byte[] strFrom;

            if (!isUtf8)
            {
                Encoding asciiEncoding = Encoding.GetEncoding("ASCII");
                Encoding utf8Encoding = Encoding.GetEncoding("UTF-8");
                strFrom = Encoding.Convert(asciiEncoding, utf8Encoding, Encoding.Default.GetBytes(policy));
            }
            else
            {
                strFrom = Encoding.UTF8.GetBytes(policy);
            }



            hmacsha1.Key = Encoding.Default.GetBytes(secret_access_key);
            MemoryStream stream = new MemoryStream(strFrom);
            byte[] dataBuffer = hmacsha1.ComputeHash(stream);
            return Convert.ToBase64String(dataBuffer, Base64FormattingOptions.InsertLineBreaks);
        }

        /// <summary>
        /// Main signing call used by the single-signature paths. It posts policy_pre and the
        /// URL-encoded policy_next as a form to SignatureURL with the session cookie, and copies
        /// the Signature and DateTime response headers into the ref arguments. It returns 0 on
        /// success and 4 on any exception, with the message in errMsg and logged next to the URL.
        /// </summary>
        private int get_assign(string policy_head, string policy_foot, ref string signature, ref string signatureTime, ref string errMsg, bool isUtf8 = false)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream reqStream = null;
            Stream receiveStream = null;
            GZipStream swr = null;
            StreamReader reader = null;
            // The suffix is URL-encoded because part suffixes contain '?partNumber=…&uploadId=…',
            // whose '&' and '=' would otherwise split the form body into extra fields. The prefix
            // holds only the verb, newlines and content type, and is sent as is.
            string policy = "policy_pre=" + policy_head + "&policy_next=" + System.Web.HttpUtility.UrlEncode(policy_foot);
            signature = string.Empty;
            int result = 0;
            string resultInfo = string.Empty;

            try
            {
                // Process-wide connection limit and a forced collection on every signature
                // request, as in get_uploadID.
                ServicePointManager.DefaultConnectionLimit = 50;
                GC.Collect();


                if (this.SignatureURL.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

                    request = HttpWebRequest.Create(this.SignatureURL) as HttpWebRequest;

                    request.ProtocolVersion = System.Net.HttpVersion.Version10;


                }
                else
                {
                    request = HttpWebRequest.Create(this.SignatureURL) as HttpWebRequest;
                }

                request.KeepAlive = false;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Headers.Add("Cookie", this.CookieInfo);


                reqStream = request.GetRequestStream();

                byte[] data = System.Text.Encoding.UTF8.GetBytes(policy);
                reqStream.Write(data, 0, data.Length);

                response = request.GetResponse() as HttpWebResponse;

                receiveStream = response.GetResponseStream();
                resultInfo = this.get_httpResult(receiveStream);

                signature = response.Headers["Signature"];
                signatureTime = response.Headers["DateTime"];
            }
            catch (WebException e)
            {
                errMsg = e.Message;
                result = 4;
                InfoLog.write(this.SignatureURL + errMsg, true);
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                result = 4;
                InfoLog.write(this.SignatureURL + errMsg, true);
            }
            finally
            {
                if (reqStream != null)
                {
                    reqStream.Close();
                }

                if (response != null)
                {
                    response.Close();
                }

                if (reader != null)
                {
                    reader.Close();
                }

                if (swr != null)
                {
                    swr.Close();
                }
            }

            return result;
        }





        /// <summary>
        /// Batch signing call: sends a list of items to BatchSignatureURL and returns the raw reply
        /// in signatureReturn for GetSignatureInfos to parse. It returns 1 for empty input, 4 on
        /// any exception with the message in errMsg, and 0 otherwise. Both the request and the
        /// reply are written to the log.
        /// </summary>
        public int get_assign(string signatureContent, ref string signatureReturn, ref string errMsg, bool useGzip = false, bool useBase64 = false)
        {
            if (string.IsNullOrEmpty(signatureContent))
            {
                errMsg = "get_assign 批量: ErrorNullParameters";
                return 1;
            }
            int result = 0;
            HttpWebRequest req = null;
            HttpWebResponse resp = null;

            Stream stream = null;
            Stream respStream = null;
            GZipStream compressedStreamReader = null;
            StreamReader reader = null;


            byte[] buffer = null;
            byte[] buffer1 = null;
            try
            {
                InfoLog.write("本次要签名字符串为:" + signatureContent, true);

                //* 获取签名
                if (this.BatchSignatureURL.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

                    req = HttpWebRequest.Create(this.BatchSignatureURL) as HttpWebRequest;

                    req.ProtocolVersion = System.Net.HttpVersion.Version10;


                }
                else
                {
                    req = HttpWebRequest.Create(this.BatchSignatureURL) as HttpWebRequest;
                }

                req.Method = "POST";
                req.UserAgent = "User-Agent: Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)";
                req.Accept = "*/*";
                req.ContentType = "text/html";
                req.Proxy = null;
                if (useGzip)
                {
                    req.Headers.Add(HttpRequestHeader.ContentEncoding, "gzip");
                }

                req.Headers.Add("Cookie", this.CookieInfo);


                //* 提交Post数据
                buffer = Encoding.UTF8.GetBytes(signatureContent);

                // With useGzip, the JSON is Base64-encoded, prefixed with 'sign_json=' and
                // gzip-compressed to match the Content-Encoding header added above. useBase64
                // sends the same form uncompressed, and otherwise the raw JSON bytes go out. The
                // callers in this class pass useGzip true.
                if (useGzip)
                {
                    //* 使用GZip压缩数据
                    string t_json_new = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(signatureContent));
                    buffer1 = ZipUtils.GZipCompressString("sign_json=" + t_json_new);
                    InfoLog.write(string.Format("<{0}>", "sign_json=" + t_json_new), true);
                }
                else if (useBase64)
                {
                    buffer1 = Encoding.UTF8.GetBytes(string.Format("sign_json={0}", Convert.ToBase64String(buffer)));
                }
                else
                {
                    buffer1 = buffer;
                }

                // ContentLength must be the length of the bytes actually sent, which after
                // compression differs from the length of the JSON.
                req.ContentLength = buffer1.Length;
                stream = req.GetRequestStream();
                stream.Write(buffer1, 0, buffer1.Length);
                stream.Close();

                //* 获取签名信息
                resp = req.GetResponse() as HttpWebResponse;


                respStream = resp.GetResponseStream();

                //* 判断是否支持GZip
                if (resp.ContentEncoding.ToLower().Contains("gzip"))
                {
                    compressedStreamReader = new GZipStream(respStream, CompressionMode.Decompress);

                    reader = new StreamReader(compressedStreamReader, Encoding.GetEncoding("utf-8"));
                    signatureReturn = reader.ReadToEnd();
                }
                else
                {
                    reader = new StreamReader(respStream, Encoding.GetEncoding("utf-8"));
                    signatureReturn = reader.ReadToEnd();
                }

                InfoLog.write("本次签名字符串为:" + signatureReturn, true);
            }
            catch (WebException e)
            {
                errMsg = e.Message;
                result = 4;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                result = 4;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }

                if (resp != null)
                {
                    resp.Close();
                }

                if (reader != null)
                {
                    reader.Close();
                }

                if (compressedStreamReader != null)
                {
                    compressedStreamReader.Close();
                }
            }

            return result;
        }


        #region 2014-06-03
        #region 线程池初始化函数
        /// <summary>
        /// 初始化线程池
        /// </summary>
        /// <returns></returns>
        private bool InitThreadPool()
        {
            // Builds the pool with one to five worker threads. StartSuspended only holds work back
            // until Start, which follows at once. Any exception leaves _smartThreadPool null and
            // returns false, and the constructor does not check the result.
            bool bRet = false;

            try
            {
                InfoLog.write(@"准备初始化线程池", true);
                _cbUploadAliyunOss = new WorkItemCallback(WorkerThreadUploadAliyunOss);
                STPStartInfo stpStartInfo = new STPStartInfo()
                {
                    StartSuspended = true,
                    MaxWorkerThreads = 5,
                    MinWorkerThreads = 1
                };
                _smartThreadPool = new SmartThreadPool(stpStartInfo);
                _smartThreadPool.Start();
                InfoLog.write(@"初始化线程池成功", true);
                bRet = true;
            }
            catch (Exception)
            {
            }

            return bRet;
        }
        #endregion


        /// <summary>
        /// 线程函数
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public object WorkerThreadUploadAliyunOss(object obj)
        {
            // Runs on a pool thread for one part. It calls uploadPartByThread up to three times
            // while the task is executing. On success, it records the part, adds its bytes to
            // UDCount and calls UpdateTaskInfo inside lock(this), because several workers share
            // this helper and the same panel. The returned UploadSuccessInfo carries the
            // zero-based PartIndex, the ETag and Succeded, which uploadLargeFileByThread reads
            // through GetResult.
            AliyunOssUploadInfo ossInfo = obj as AliyunOssUploadInfo;

            UcTaskPanel taskPanel = ossInfo.TaskPanel;
            string ETag = string.Empty;

            string uploadID = ossInfo.UploadId;

            int partIndex = ossInfo.PartIndex;

            string errMsg = string.Empty;
            UploadSuccessInfo ret = new UploadSuccessInfo();
            ret.Succeded = false;
            ret.PartIndex = partIndex;

            int maxTryNum = 3;

            long nTotalCount = 0;

            try
            {
                bool ret1 = false;
                do
                {
                    // nTotalCount is cleared before each attempt, so only the bytes of the attempt
                    // that succeeded are added to progress.
                    nTotalCount = 0;

                    ret1 = uploadPartByThread(ref taskPanel, ossInfo.TargetObject, uploadID, partIndex, ossInfo.StartPos, ossInfo.EndPos, ref ETag, ref errMsg, ref nTotalCount);
                    // A failure after a pause leaves the loop without spending a retry; only
                    // failures while executing count toward the three.
                    if (!ret1 && taskPanel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId)
                    {
                        maxTryNum--;
                        if (maxTryNum == 0)
                        {
                            break;
                        }
                    }
                }
                while (!ret1 && taskPanel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId);


                if (ret1)
                {
                    lock (this)
                    {
                        this.DeleUpdateOssUploadInfo(taskPanel.UcTaskInfo.TaskFileUniqueId, partIndex + 1, ETag, uploadID);
                        taskPanel.UcTaskInfo.UDCount += (ulong)nTotalCount;
                        this.UpdateTaskInfo(taskPanel.UcTaskInfo);
                    }

                    ret.ETag = ETag;
                    ret.Succeded = true;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                ret.ErrMsg = errMsg;
            }

            return ret;
        }





        /// <summary>
        /// 上传部分文件支持多线程
        /// </summary>
        public bool uploadPartByThread(ref UcTaskPanel panel, string targetObject, string uploadID, int partNum, long startPos, long endPos, ref string ETag, ref string errMsg, ref long nTotalCount)
        {
            // Pool version of the panel part upload, with the same signing, range header and 1 MiB
            // copy loop. It reports the bytes sent through nTotalCount instead of changing UDCount
            // and has no pause between blocks. Parallel parts therefore do not race on the
            // counter, and the worker adds progress only once a part is accepted.
            string rangeHeader = string.Format("x-oss-copy-source-range:bytes={0}-{1}", startPos, endPos);

            string policy_prefix = String.Format("PUT\n{0}\n{1}\n", "", this.contentType);
            string policy_suffix = String.Format("\n{0}\n/{1}/{2}?partNumber={3}&uploadId={4}", rangeHeader, this._bucketName, targetObject, partNum + 1, uploadID);

            string signatureTime = "";
            string signature = string.Empty;

            int result = -1;

            if (BatchSignature)
            {
                // As in completeUpload, the batch key is policy_suffix, including its range header
                // line.
                string policy = "{method:\"PUT\n\napplication/octet-stream\n\",signature_list:[{file_name:\"" + targetObject.Substring(targetObject.LastIndexOf("/") + 1) + "\",key:\"" + policy_suffix + "\",}]}";
                string infoReturn = string.Empty;
                result = this.get_assign(policy, ref infoReturn, ref errMsg, true, false);
                SignatureReturn signInfo = null;
                if (GetSignatureInfos(infoReturn, ref signInfo) != 0)
                {
                    result = 4;
                }
                else
                {
                    foreach (Signature sign in signInfo.SignatureList)
                    {
                        signature = sign.SignatureDetail;
                        signatureTime = sign.Date_Time;
                    }
                }
            }
            else
            {
                result = this.get_assign(policy_prefix, policy_suffix, ref signature, ref signatureTime, ref errMsg, false);
            }

            if (result != 0)
            {
                if (errMsg.IndexOf("未能解析此远程名称") != -1)
                {
                    errMsg = "请检查网络状况";
                }
                else
                {
                    errMsg = "文件签名失败";
                }
                return false;
            }


            string requestURL = String.Format("http://{0}.{1}/{2}?partNumber={3}&uploadId={4}", this._bucketName, this._host, targetObject, partNum + 1, uploadID);

            HttpWebRequest request = null;

            Stream reqStream = null;
            FileStream fs = null;

            try
            {

                request = (HttpWebRequest)HttpWebRequest.Create(requestURL);

                request.KeepAlive = false;
                request.Method = "PUT";
                request.ContentType = contentType;

                request.Date = DateTime.Parse(signatureTime);
                request.Headers.Add(rangeHeader);
                request.Headers.Add("Authorization:OSS " + OSSAccessKeyId + ":" + signature);

                reqStream = request.GetRequestStream();

                if (!panel.Connected)
                {
                    panel.Connected = true;
                    if (panel.deleUpdateConnMsg != null)
                    {
                        panel.deleUpdateConnMsg.BeginInvoke("已建立连接……", null, null);
                    }
                }

                fs = new FileStream(panel.UcTaskInfo.LocalFile, FileMode.Open, FileAccess.Read);

                int bufferLength = 1048576; //bytes
                byte[] buffer = new byte[bufferLength];


                fs.Position = startPos;
                long bytesRead = 0;
                do
                {
                    bytesRead = fs.Read(buffer, 0, bufferLength);
                    nTotalCount += bytesRead;

                    reqStream.Write(buffer, 0, (int)bytesRead);
                    // Boundaries other than the end of the file lie a whole number of 1 MiB blocks
                    // from startPos, since parts are 10 MiB, so full blocks never pass endPos. The
                    // final part, which may be longer after the tail merge, stops on the short
                    // read at the end of the file.
                    if (bytesRead < bufferLength || fs.Position > endPos)
                    {
                        break;
                    }
                }
                while (panel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId);
            }
            catch (System.Net.WebException ex)
            {
                InfoLog.write("上传文件: " + ex.Message, true);
                errMsg = "网络异常,请稍后重试";
            }
            catch (Exception ex)
            {
                if (ex.Message.IndexOf(panel.UcTaskInfo.LocalFile) != -1)
                {
                    errMsg = "文件被占用，请关闭后重试";
                }
                else
                {
                    errMsg = "文件读写异常，请稍后重试";
                }
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }

                if (reqStream != null)
                {
                    reqStream.Close();
                }
            }

            // 分片未完整写入(暂停或读写异常)时不提交,以免残缺的分片被记为已上传
            if (nTotalCount != endPos - startPos + 1)
            {
                // Abort drops the request, so the short body is never stored as this part.
                request.Abort();
                return false;
            }

            HttpWebResponse res = null;
            try
            {
                res = request.GetResponse() as HttpWebResponse;
            }
            catch (WebException e)
            {
                try
                {
                    // e.Response is null when no response arrived; the empty catch absorbs that
                    // case.
                    Stream receiveStream0 = e.Response.GetResponseStream();
                    string info = get_httpResult(receiveStream0);
                    InfoLog.write(info, true);
                }
                catch (Exception)
                {

                }

                errMsg = "网络异常,请稍后重试";


                return false;
            }

            ETag = res.Headers.Get("ETag");
            res.Close();

            if (ETag == "")
            {
                errMsg = "服务器返回异常,ETag为空";
                return false;
            }

            return true;


        }
        #endregion


        /// <summary>
        /// 多线程分块上传大文件
        /// </summary>
        /// <param name="panel"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public bool uploadLargeFileByThread(ref UcTaskPanel panel, ref string errMsg)
        {
            // Parallel, resumable multipart upload. It reuses or creates the upload id, splits the
            // file into 10 MiB parts, skips parts already listed in UploadedPartXml and queues the
            // rest on the thread pool. It then waits until the pool is idle or the task leaves the
            // executing state, and gathers each worker's result. When every queued part succeeded,
            // it rebuilds the part list in ascending order and completes the upload if the task is
            // still executing or all bytes are counted.
            long fSize = FileUtil.GetFileSize(panel.UcTaskInfo.LocalFile, ref errMsg);

            if (fSize==-1)
            {
                return false;
            }

            string tips = "";

            string fTarget = panel.UcTaskInfo.RemoteFile;

            if (fTarget.StartsWith("http://"))
            {
                fTarget = fTarget.Substring("http://".Length);
            }

            int pos = 0;

            if ((pos = fTarget.IndexOf("/")) == -1)
            {
                throw new Exception("无效的上传路径");
            }

            fTarget = fTarget.Substring(pos + 1);

            string uploadID = string.Empty;

            if (string.IsNullOrEmpty(PreUploadID))
            {
                uploadID = this.get_uploadID(fTarget, ref tips);
            }
            else
            {
                uploadID = PreUploadID;
            }

            if (uploadID == "")
            {
                errMsg = tips;
                return false;
            }

            long partSize = 10 * 1024 * 1024;

            //calc part number
            double a = System.Convert.ToDouble(fSize);

            if (panel.UcTaskInfo.UDTotal == 0)
            {
                panel.UcTaskInfo.UDTotal = System.Convert.ToUInt64(fSize);
            }

            double b = System.Convert.ToDouble(partSize);
            int partNumber = System.Convert.ToInt32(Math.Ceiling(a / b));
            // A tail shorter than 100 KiB (102400 bytes) is merged into the previous part.
            // Example: a file of 21022720 bytes (20 MiB + 50 KiB) gives ceil = 3 parts, but the
            // third would hold only 51200 bytes, so partNumber drops to 2 and the last part runs
            // from 10485760 to the final byte.
            if ((a - ((partNumber - 1) * partSize)) < 102400)
            {
                partNumber--;
            }


            XmlDocument d = new XmlDocument();
            if (string.IsNullOrEmpty(this.UploadedPartXml))
            {
                d.LoadXml("<CompleteMultipartUpload/>");
            }
            else
            {
                d.LoadXml(this.UploadedPartXml);
            }

            XmlNode root = d.SelectSingleNode("CompleteMultipartUpload");

            if (panel.deleUpdateConnMsg != null)
            {
                panel.deleUpdateConnMsg.BeginInvoke("准备建立连接……", null, null);
            }

            // UDCount is rebuilt from 0: parts already listed add their lengths below, and workers
            // add each new part when it is accepted.
            panel.UcTaskInfo.UDCount = 0;

            List<IWorkItemResult> ulList = new List<IWorkItemResult>();
            List<AliyunOssUploadInfo> ossInfoList = new List<AliyunOssUploadInfo>();
            for (int i = 0; i < partNumber && panel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId; i++)
            {
                #region already upload
                // Each index is looked up among the PartNumber elements of the restored list. A
                // match means that part was accepted in an earlier run, so it is not queued again.
                XmlNodeList preUploadedPartList = d.SelectNodes("/CompleteMultipartUpload/Part/PartNumber");
                bool bYes = false;
                if (preUploadedPartList != null)
                {
                    foreach (XmlNode xn in preUploadedPartList)
                    {
                        if (string.Compare(xn.InnerText.Trim(), (i + 1).ToString(), true) == 0)
                        {
                            bYes = true;
                            break;
                        }
                    }
                }

                long startPos = i * partSize;
                long endPos = (i + 1) * partSize - 1;

                if (endPos > fSize - 1)
                {
                    endPos = fSize - 1;
                }

                // The last index always ends at the final byte, which stretches it over a merged
                // tail.
                if (i==partNumber-1)
                {
                    endPos = fSize - 1;
                }
                #endregion

                if (bYes)
                {
                    // endPos - (startPos - 1) is the part's length, the same as endPos - startPos
                    // + 1.
                    panel.UcTaskInfo.UDCount += (ulong)(endPos - (startPos - 1));
                }
                else
                {
                    AliyunOssUploadInfo ossInfo = new AliyunOssUploadInfo();
                    ossInfo.TargetObject = fTarget;
                    ossInfo.UploadId = uploadID;
                    ossInfo.PartIndex = i;
                    ossInfo.StartPos = startPos;
                    ossInfo.EndPos = endPos;
                    // Every item shares the same panel object, which is why workers update its
                    // counters under a lock.
                    ossInfo.TaskPanel = panel;

                    ossInfoList.Add(ossInfo);
                }
            }
            foreach (AliyunOssUploadInfo aliyunInfo in ossInfoList)
            {
                ulList.Add(_smartThreadPool.QueueWorkItem(_cbUploadAliyunOss, aliyunInfo));

            }

            // Polling WaitForIdle every 500 ms lets a pause end the wait within about half a
            // second, instead of blocking until every part finishes.
            bool isIdle = false;
            do
            {
                isIdle = _smartThreadPool.WaitForIdle(500);
            }
            while (panel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId && !isIdle);


            if (panel.UcTaskInfo.StatusId == HelperConfig.PausingStatusId)
            {
                // Cancel(true) cancels the work items still queued in the pool; their GetResult
                // then throws, which the loop below counts as a failure.
                _smartThreadPool.Cancel(true);
            }

            bool allPartsSucceeded = true;
            foreach (var uResult in ulList)
            {
                try
                {
                    // A result that is not a success, or an item whose GetResult throws, marks the
                    // whole batch as failed. The ETags of successful parts are still appended.
                    UploadSuccessInfo successInfo = uResult.GetResult() as UploadSuccessInfo;
                    if (!successInfo.Succeded)
                    {
                        allPartsSucceeded = false;
                        continue;
                    }

                    // New parts are appended after the restored ones, so the list is not in part
                    // order until it is rebuilt below.
                    XmlNode el = d.CreateElement("Part");
                    XmlNode elPartNumber = d.CreateElement("PartNumber");
                    elPartNumber.InnerText = (successInfo.PartIndex + 1).ToString();
                    XmlNode elETag = d.CreateElement("ETag");
                    elETag.InnerText = successInfo.ETag;

                    el.AppendChild(elPartNumber);
                    el.AppendChild(elETag);

                    root.AppendChild(el);
                }
                catch
                {
                    allPartsSucceeded = false;
                }
            }
            if (allPartsSucceeded)
            {
                // Rebuilds the list in ascending part order from 1 to partNumber, taking each ETag
                // from the second child of the matching Part. This relies on PartNumber being the
                // first child and ETag the second, as in every Part built in this class, and
                // UploadedPartXml has to follow the same layout.
                XmlNodeList preUploadedPartList = d.SelectNodes("/CompleteMultipartUpload/Part");
                bool bYes = false;

                XmlDocument xdReArrange = new XmlDocument();
                xdReArrange.LoadXml("<CompleteMultipartUpload/>");
                root = xdReArrange.SelectSingleNode("CompleteMultipartUpload");
                for (int mm = 0; mm < partNumber; mm++)
                {
                    bYes = false;
                    foreach (XmlNode xn in preUploadedPartList)
                    {
                        foreach (XmlNode xn1 in xn.ChildNodes)
                        {
                            if (xn1.Name == "PartNumber")
                            {
                                if (xn1.InnerText == (mm + 1).ToString())
                                {
                                    bYes = true;
                                    break;
                                }
                            }
                        }

                        if (bYes)
                        {
                            XmlNode el = xdReArrange.CreateElement("Part");
                            XmlNode elPartNumber = xdReArrange.CreateElement("PartNumber");
                            elPartNumber.InnerText = (mm + 1).ToString();
                            XmlNode elETag = xdReArrange.CreateElement("ETag");
                            elETag.InnerText = xn.ChildNodes[1].InnerText;

                            el.AppendChild(elPartNumber);
                            el.AppendChild(elETag);

                            root.AppendChild(el);
                            break;
                        }
                    }
                }
                // 暂停时分片若已全部传完,同样合并成文件
                if (panel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId || panel.UcTaskInfo.UDCount == panel.UcTaskInfo.UDTotal)
                {
                    MemoryStream ms = new MemoryStream();
                    XmlTextWriter xtw = new XmlTextWriter(ms, Encoding.UTF8);
                    xtw.Formatting = System.Xml.Formatting.Indented;
                    xdReArrange.Save(xtw);

                    StreamReader sr = new StreamReader(ms, Encoding.UTF8);
                    ms.Position = 0;
                    string uploadXml = sr.ReadToEnd();
                    sr.Close();
                    ms.Close();

                    tips = "";
                    // Same completion step as the sequential path; success is judged by whether
                    // completeUpload left a message in tips.
                    this.completeUpload(fTarget, uploadID, fSize, uploadXml, ref tips);

                    if (tips != "")
                    {
                        errMsg = tips;
                        return false;
                    }
                }
            }
            else if (panel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId)
            {
                return false;
            }

            return true;
        }
    } //OssHelper
}
