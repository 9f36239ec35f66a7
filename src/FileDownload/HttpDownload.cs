/*
 * Downloads remote files to local paths over HTTP or HTTPS and reports the result as a return
 * code, writing failures to InfoLog instead of throwing them. Besides a raw-socket request sender,
 * the overloads follow the same steps: pick or resume a local file, build an HttpWebRequest with
 * no proxy, add a Range header when part of the file already exists, then copy the response stream
 * in 32 KB chunks. The md5 overload records in-progress downloads in a sidecar ".txt" file through
 * DownloadCheck. The panel overloads stop when the task leaves the executing status and report
 * progress to the panel; the TaskInfo one hands files over 5 MB to DownloadUtil. Every HTTPS
 * branch sets the process-wide certificate callback and forces HTTP/1.0.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ElneTor.Utils;
using ElneTor.Views;
using System.Net;
using System.Net.Sockets;
using System.IO;
using ElneTor.Entities;

namespace ElneTor.FileDownload
{
    /// <summary>
    /// Concrete FileDownloadBehavior for HTTP URLs; PerformDownload(ref UcTaskPanel, ref Bag, ref
    /// string) is an extra public method, not an override.
    /// </summary>
    class HttpDownload : FileDownloadBehavior
    {
        /// <summary>
        /// Called by the TaskInfo-based PerformDownload with the panel's TaskInfo about every 3 MB
        /// written; when null no progress callbacks happen, and the bool it returns is ignored.
        /// </summary>
        public DeleUtils.UpdateTaskInfo UpdateTaskInfo;

        /// <summary>
        /// Opens a TCP connection to host:port and sends one hand-built GET request for
        /// /baseUrl/fileUrl. Returns -1 when any of host, port, baseUrl, fileUrl or storagePath is
        /// null or empty, or when a SocketException occurs, and 0 once Send returns. Only
        /// SocketException is caught, so a bad host or port text escapes to the caller as a
        /// FormatException.
        /// </summary>
        public override int DownloadFile(string host, string port, string baseUrl, string fileUrl, string storagePath, string md5)
        {
            if (string.IsNullOrEmpty(host)
                || string.IsNullOrEmpty(port)
                || string.IsNullOrEmpty(baseUrl)
                || string.IsNullOrEmpty(fileUrl)
                || string.IsNullOrEmpty(storagePath))
            {
                return -1;
            }

            int iRet = 0;
            Socket clientSocket = null;
            IPAddress ipAddress = null;
            IPEndPoint iPEndPoint = null;
            string requestPath = string.Empty;
            string requestText = string.Empty;
            FileStream fileStream = null;

            try
            {
                clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                ipAddress = IPAddress.Parse(host);
                iPEndPoint = new IPEndPoint(ipAddress, Convert.ToInt32(port));
                clientSocket.Connect(iPEndPoint);

                // Example: baseUrl "files" and fileUrl "a/b.zip" give the request line target
                // "/files/a/b.zip".
                requestPath = string.Format("/{0}/{1}",
                    baseUrl, fileUrl);
                // The trailing empty "\r\n" ends the header block; without it the server would
                // keep waiting for more headers.
                requestText = string.Format(
"GET {0} http/1.1\r\n" +
"Host: http://{1}:{2}/{3}/{4}\r\n" +
"User-Agent: Mozilla/5.0 (Windows NT 6.1; WOW64; rv:23.0) Gecko/20100101 Firefox/23.0\r\n" +
"Accept: text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8\r\n" +
"Accept-Language: en-US,en;q=0.5\r\n" +
"Accept-Encoding: gzip, deflate\r\n" +
"Connection: keep-alive\r\n" +
"Cache-Control: max-age=0\r\n" +
"\r\n"
                    , requestPath, host, port, baseUrl, fileUrl);

                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(requestText);

                int nTotalSize = bytes.Length;
                int nHasSended = 0;

                // One Send call with offset nHasSended (0) and length nTotalSize, so the whole
                // encoded request goes out in a single call.
                clientSocket.Send(bytes, nHasSended, nTotalSize - nHasSended, SocketFlags.None);
            }
            catch (SocketException ex)
            {
                iRet = -1;
                InfoLog.write("DownloadFile发生异常: " + ex.Message, true);
            }
            finally
            {
                // Close is called only on a connected socket; Dispose runs either way so a socket
                // whose Connect failed is still released.
                if (clientSocket != null)
                {
                    if (clientSocket.Connected)
                    {
                        clientSocket.Close();
                    }

                    clientSocket.Dispose();
                }

                if (fileStream != null)
                {
                    fileStream.Flush();
                    fileStream.Close();
                }
            }

            return iRet;
        }

        /// <summary>
        /// Resumable download checked against md5. Returns -2 when fileUrl, storagePath or md5 is
        /// null or empty, 0 on success or when DownloadCheck reports status 4, and -1 on any caught
        /// exception or an unknown check status.
        /// </summary>
        public override int DownloadFile(string fileUrl, string storagePath, string md5)
        {
            if (string.IsNullOrEmpty(fileUrl) || string.IsNullOrEmpty(storagePath) || string.IsNullOrEmpty(md5))
            {
                //传入参数错误
                return -2;
            }

            int iRet = 0;
            FileStream fileStream = null;
            HttpWebResponse httpWebResponse = null;
            HttpWebRequest httpWebRequest = null;
            Stream stream = null;

            // Read buffer reused on every loop pass; each Write takes only the nRead bytes
            // actually filled.
            Byte[] btArray = new Byte[32 * 1024];
            long nTotalSize = 0;
            int nRead = 0;
            long nOldEndPoint = 0;

            // Sidecar path, e.g. "D:\\dl\\a.zip" gives "D:\\dl\\a.zip.txt"; it holds the md5 while
            // a download is unfinished.
            string txtPath = storagePath + ".txt";

            try
            {
                // DownloadCheck decides from the file, the sidecar and md5: -1, 0 and 1 start a
                // new file in a created folder, 2 appends to the existing file, 3 truncates it, 4
                // returns at once.
                int nCheckStatus = DownloadCheck.CheckFileExists(storagePath, txtPath, md5);
                switch (nCheckStatus)
                {
                    case -1:
                    case 0:
                    case 1:
                        // storagePath must contain a backslash; otherwise LastIndexOf gives -1,
                        // Substring throws, and the catch turns it into -1.
                        if (!Directory.Exists(storagePath.Substring(0, storagePath.LastIndexOf("\\"))))
                        {
                            Directory.CreateDirectory(storagePath.Substring(0, storagePath.LastIndexOf("\\")));
                        }

                        fileStream = new FileStream(storagePath, FileMode.Create);
                        // The sidecar is written right after the fresh file is created so a later
                        // call can see that this file is an unfinished download of md5.
                        DownloadCheck.WriteToFile(txtPath, md5);
                        break;
                    case 2:
                        fileStream = new FileStream(storagePath, FileMode.Open, FileAccess.Write);
                        // The resume point is the current file length, e.g. 1048576 bytes leads to
                        // a request for bytes 1048576 onward.
                        fileStream.Seek(0, SeekOrigin.End);
                        nOldEndPoint = fileStream.Position;
                        break;
                    case 3:
                        fileStream = new FileStream(storagePath, FileMode.Create, FileAccess.Write);
                        DownloadCheck.WriteToFile(txtPath, md5);
                        break;
                    case 4:
                        // Returns 0 before any file or request is opened, so the finally block has
                        // nothing to close.
                        return iRet;
                }

                // Reached for any check status outside the cases above, since none of them opened
                // a file.
                if (fileStream == null)
                {
                    return -1;
                }

                if (fileUrl.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    // The callback is static on ServicePointManager, so it applies to every later
                    // HTTPS request in the process, not just this one.
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;

                    httpWebRequest = WebRequest.Create(fileUrl) as HttpWebRequest;

                    httpWebRequest.ProtocolVersion = HttpVersion.Version10;
                }
                else
                {
                    httpWebRequest = WebRequest.Create(fileUrl) as HttpWebRequest;
                }

                httpWebRequest.Proxy = null;

                if (nOldEndPoint != 0)
                {
                    // AddRange(long) asks for an open-ended range from nOldEndPoint to the end of
                    // the resource.
                    httpWebRequest.AddRange(nOldEndPoint);
                }

                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                // 服务器不支持Range时返回整个文件,从头写
                if (nOldEndPoint != 0 && httpWebResponse.StatusCode != HttpStatusCode.PartialContent)
                {
                    // Truncating also moves the position back to 0, so the full body returned by
                    // the server overwrites the stale partial data from the start.
                    fileStream.SetLength(0);
                }
                stream = httpWebResponse.GetResponseStream();

                // Copies until Read returns 0 at the end of the body; stream is checked for null
                // before each read.
                while (stream != null && (nRead = stream.Read(btArray, 0, btArray.Length)) > 0)
                {
                    fileStream.Write(btArray, 0, nRead);
                    nTotalSize += nRead;
                }

                //下载完成，删除文件
                if (System.IO.File.Exists(txtPath))
                {
                    // The sidecar is removed only after the whole body was copied without an
                    // exception; on failure it stays so the next call can resume via status 2.
                    System.IO.File.Delete(txtPath);
                }
            }
            catch (Exception ex)
            {
                InfoLog.write("DownloadFile发生异常: " + ex.Message + "_" + fileUrl, true);
                iRet = -1;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Flush();
                    fileStream.Close();
                }

                if (stream != null)
                {
                    stream.Close();
                }

                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }

            return iRet;
        }

        /// <summary>
        /// Certificate callback that accepts a server certificate only when validation reported
        /// SslPolicyErrors.None.
        /// </summary>
        private static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate
            , System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Plain download without resume or md5: localPath is always recreated. Returns false on
        /// any caught exception, true otherwise.
        /// </summary>
        public override bool DownloadFile(string remotePath, string localPath)
        {
            bool bRet = true;
            FileStream fileStream = null;
            HttpWebResponse httpWebResponse = null;
            HttpWebRequest httpWebRequest = null;
            Stream stream = null;

            Byte[] btArray = new Byte[32 * 1024];
            long nTotalSize = 0;
            int nRead = 0;

            try
            {
                if (remotePath.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;

                    httpWebRequest = WebRequest.Create(remotePath) as HttpWebRequest;

                    httpWebRequest.ProtocolVersion = HttpVersion.Version10;
                }
                else
                {
                    httpWebRequest = WebRequest.Create(remotePath) as HttpWebRequest;
                }

                httpWebRequest.Proxy = null;

                // localPath must contain a backslash; the folder part, e.g. "D:\\dl" from
                // "D:\\dl\\a.zip", is created when missing.
                string filePath = localPath.Substring(0, localPath.LastIndexOf("\\"));
                DirectoryInfo fileDir = new DirectoryInfo(filePath);
                if (!fileDir.Exists)
                {
                    fileDir.Create();
                }

                // The file is created before the request is sent, so a failed request still leaves
                // an empty or partial file at localPath.
                fileStream = new FileStream(localPath, FileMode.Create, FileAccess.Write);
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                stream = httpWebResponse.GetResponseStream();

                while (stream != null && (nRead = stream.Read(btArray, 0, btArray.Length)) > 0)
                {
                    fileStream.Write(btArray, 0, nRead);
                    nTotalSize += nRead;
                }
            }
            catch (Exception ex)
            {
                InfoLog.write("DownloadFile发生异常1: " + ex.Message + "_" + remotePath, true);
                bRet = false;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Flush();
                    fileStream.Close();
                }

                if (stream != null)
                {
                    stream.Close();
                }

                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }

            return bRet;
        }

        /// <summary>
        /// Bag-based download: resumes bagInfo.save_path from its current length with no md5 check.
        /// Returns -1 when panel is null, on any caught exception, or when fewer bytes arrive than
        /// the response's ContentLength; errMsg is set only in the catch blocks.
        /// </summary>
        public int PerformDownload(ref UcTaskPanel panel, ref Bag bagInfo, ref string errMsg)
        {
            if (panel == null)
            {
                return -1;
            }

            int iRet = 0;
            FileStream fileStream = null;
            HttpWebResponse httpWebResponse = null;
            Stream stream = null;

            Byte[] btArray = new Byte[32 * 1024];
            long nTotalSize = 0;
            int nRead = 0;
            long nOldEndPoint = 0;

            try
            {
                // Any existing file is treated as a partial download of this URL and appended to.
                if (File.Exists(bagInfo.save_path))
                {
                    fileStream = new FileStream(bagInfo.save_path, FileMode.Open, FileAccess.Write);
                    fileStream.Seek(0, SeekOrigin.End);
                    nOldEndPoint = fileStream.Position;
                }
                else
                {
                    if (!Directory.Exists(bagInfo.save_path.Substring(0, bagInfo.save_path.LastIndexOf("\\"))))
                    {
                        Directory.CreateDirectory(bagInfo.save_path.Substring(0, bagInfo.save_path.LastIndexOf("\\")));
                    }

                    fileStream = new FileStream(bagInfo.save_path, FileMode.Create);
                }

                if (fileStream == null)
                {
                    return -1;
                }

                HttpWebRequest httpWebRequest = null;

                // down_path holds the URL as Base64 of UTF-8 text; invalid Base64 throws
                // FormatException, handled by the general catch after the local file is already
                // opened.
                string tmpDownPath = Encoding.UTF8.GetString(Convert.FromBase64String(bagInfo.down_path));
                if (tmpDownPath.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;

                    httpWebRequest = WebRequest.Create(tmpDownPath) as HttpWebRequest;

                    httpWebRequest.ProtocolVersion = HttpVersion.Version10;
                }
                else
                {
                    httpWebRequest = WebRequest.Create(tmpDownPath) as HttpWebRequest;
                }

                httpWebRequest.Proxy = null;
                httpWebRequest.KeepAlive = true;

                if (nOldEndPoint != 0)
                {
                    httpWebRequest.AddRange(nOldEndPoint);
                }

                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                if (panel.deleUpdateConnMsg != null)
                {
                    // BeginInvoke runs the connection message callback asynchronously, so the
                    // download does not wait for the UI.
                    panel.deleUpdateConnMsg.BeginInvoke("已建立连接……", null, null);
                }

                if (nOldEndPoint != 0 && httpWebResponse.StatusCode != HttpStatusCode.PartialContent)
                {
                    fileStream.SetLength(0);
                }
                stream = httpWebResponse.GetResponseStream();
                // For a 206 response ContentLength is the remaining byte count, not the full file
                // size, matching what nTotalSize counts here.
                long TotalSize = httpWebResponse.ContentLength;

                // The loop also stops as soon as the panel's task status is no longer the
                // executing status, e.g. after a pause.
                while (stream != null && (nRead = stream.Read(btArray, 0, btArray.Length)) > 0 && panel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId)
                {
                    fileStream.Write(btArray, 0, nRead);
                    nTotalSize += nRead;
                }

                // Example: 10 MB remaining, paused after 4 MB, gives -1; an unknown length (-1)
                // never triggers this check.
                if (nTotalSize < TotalSize)
                {
                    iRet = -1;
                }
            }
            catch (WebException webEx)
            {
                iRet = -1;
                // HTTP errors, such as status ProtocolError or a message with the 416 text, pass
                // the server message through; other failures get the generic network message.
                if (webEx.Message.IndexOf("远程服务器返回错误: (416) Requested Range Not Satisfiable") == -1 && webEx.Status != WebExceptionStatus.ProtocolError)
                {
                    errMsg = "网络异常,请稍后重试";
                }
                else
                {
                    errMsg = webEx.Message;
                }

                InfoLog.write(webEx.Message, true);
            }
            catch (Exception ex)
            {
                InfoLog.write("PerformDownload发生异常: " + ex.Message, true);
                iRet = -1;
                errMsg = "下载发生异常!";
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Flush();
                    fileStream.Close();
                }

                if (stream != null)
                {
                    stream.Close();
                }

                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }

            return iRet;
        }

        /// <summary>
        /// TaskInfo-based download: the URL comes from UcTaskInfo.LocalFile and the target path
        /// from UcTaskInfo.RemoteFile. It fills UDTotal and UDCount, marks the task finished when
        /// they match, and returns 0, -1, or the result of DownloadUtil for large files.
        /// </summary>
        public override int PerformDownload(ref UcTaskPanel panel, ref string errMsg)
        {
            if (panel == null)
            {
                return -1;
            }

            int nRet = 0;
            long lngFileSize = 0;

            try
            {
                // The size is probed only when UDTotal is unknown (0); a probe result of 0 fails
                // the task, while a probe exception is swallowed and lngFileSize stays 0.
                if (panel.UcTaskInfo.UDTotal == 0)
                {
                    lngFileSize = WebUtil.GetHttpLength(panel.UcTaskInfo.LocalFile);
                    if (lngFileSize == 0)
                    {
                        panel.ErrMsg = "无法获取文件信息";
                        return -1;
                    }
                }
            }
            catch { }

            if (lngFileSize != 0)
            {
                panel.UcTaskInfo.UDTotal = (ulong)lngFileSize;
            }

            // 5 * 1024 * 1024 = 5,242,880 bytes; a 6 MB file, known from the probe or a stored
            // UDTotal, goes to DownloadUtil.downloadEx instead of the loop below.
            long lngBigFileSize = 5 * 1024 * 1024;

            if (lngFileSize > lngBigFileSize || panel.UcTaskInfo.UDTotal > (ulong)lngBigFileSize)
            {
                return new DownloadUtil().downloadEx(panel, ref errMsg);
            }

            FileStream fileStream = null;
            HttpWebResponse httpWebResponse = null;
            HttpWebRequest httpWebRequest = null;
            Stream stream = null;

            Byte[] btArray = new Byte[32 * 1024];
            long nTotalSize = 0;
            int nRead = 0;
            long nOldEndPoint = 0;

            try
            {
                if (panel.UcTaskInfo.LocalFile.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;

                    httpWebRequest = WebRequest.Create(panel.UcTaskInfo.LocalFile) as HttpWebRequest;

                    httpWebRequest.ProtocolVersion = HttpVersion.Version10;
                }
                else
                {
                    httpWebRequest = WebRequest.Create(panel.UcTaskInfo.LocalFile) as HttpWebRequest;
                }

                httpWebRequest.Proxy = null;

                // Resumes from the existing file length and counts those bytes as already done in
                // UDCount.
                if (File.Exists(panel.UcTaskInfo.RemoteFile))
                {
                    FileInfo fileInfo = new FileInfo(panel.UcTaskInfo.RemoteFile);
                    nOldEndPoint = fileInfo.Length;
                    panel.UcTaskInfo.UDCount = Convert.ToUInt64(nOldEndPoint);
                }
                else
                {
                    if (!Directory.Exists(panel.UcTaskInfo.RemoteFile.Substring(0, panel.UcTaskInfo.RemoteFile.LastIndexOf("\\"))))
                    {
                        Directory.CreateDirectory(panel.UcTaskInfo.RemoteFile.Substring(0, panel.UcTaskInfo.RemoteFile.LastIndexOf("\\")));
                    }
                }

                if (nOldEndPoint != 0)
                {
                    httpWebRequest.AddRange(nOldEndPoint);
                }

                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                if (panel.deleUpdateConnMsg != null)
                {
                    panel.deleUpdateConnMsg.BeginInvoke("已建立连接……", null, null);
                }

                // A task stopped while connecting throws here; the general catch then sets errMsg
                // to the file read/write message, because this text does not match the
                // connection-reset check.
                if (panel.UcTaskInfo.StatusId != HelperConfig.ExecutingStatusId)
                {
                    throw new Exception("当前任务已失效");
                }

                // The file is opened only after the response arrives. A response that is not 206
                // means the server ignored the range, so the file and UDCount restart at 0.
                if (File.Exists(panel.UcTaskInfo.RemoteFile))
                {
                    fileStream = new FileStream(panel.UcTaskInfo.RemoteFile, FileMode.Open, FileAccess.Write);
                    fileStream.Seek(0, SeekOrigin.End);
                    if (httpWebResponse.StatusCode != HttpStatusCode.PartialContent)
                    {
                        fileStream.SetLength(0);
                        panel.UcTaskInfo.UDCount = 0;
                    }
                }
                else
                {
                    fileStream = new FileStream(panel.UcTaskInfo.RemoteFile, FileMode.Create);
                }

                if (fileStream == null)
                {
                    throw new Exception("文件打开失败");
                }

                stream = httpWebResponse.GetResponseStream();
                long TotalSize = httpWebResponse.ContentLength;
                // UDTotal is filled from the response only when still unknown; a missing length
                // (-1) makes Convert.ToUInt64 throw OverflowException, handled by the general
                // catch.
                if (panel.UcTaskInfo.UDTotal == 0)
                {
                    panel.UcTaskInfo.UDTotal = Convert.ToUInt64(TotalSize);
                }

                while (stream != null && (nRead = stream.Read(btArray, 0, btArray.Length)) > 0 && panel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId)
                {
                    fileStream.Write(btArray, 0, nRead);
                    nTotalSize += nRead;
                    panel.UcTaskInfo.UDCount += Convert.ToUInt64(nRead);
                    // nTotalSize counts bytes since the last callback: once it reaches 3,145,728
                    // the callback fires and the remainder is kept, e.g. 3,170,304 leaves 24,576.
                    if (UpdateTaskInfo != null && nTotalSize / 1024 / 1024 / 3 > 0)//every 3M 
                    {
                        nTotalSize = nTotalSize % (1024 * 1024 * 3);
                        UpdateTaskInfo(panel.UcTaskInfo);
                    }
                }

                // Finished is set only on an exact match; a paused or short download keeps its
                // current status and still returns 0.
                if (panel.UcTaskInfo.UDCount == panel.UcTaskInfo.UDTotal)
                {
                    panel.UcTaskInfo.StatusId = HelperConfig.FinishedStatusId;
                }
            }
            catch (WebException webEx)
            {
                // Messages containing "404" are passed through to errMsg; every other WebException
                // gets the generic network message.
                if (webEx.Message.IndexOf("404") != -1)
                {
                    errMsg = webEx.Message;
                }
                else
                {
                    errMsg = "网络异常,请稍后重试";
                }
                InfoLog.write("PerformDownload发生异常: " + webEx.Message, true);
                nRet = -1;
            }
            catch (Exception ex)
            {
                // A forcibly closed connection during a read is reported as a network error; every
                // other exception is reported as a file read/write error.
                if (ex.Message.IndexOf("无法从传输连接中读取数据: 远程主机强迫关闭了一个现有的连接") != -1)
                {
                    errMsg = "网络异常,请稍后重试";
                }
                else
                {
                    errMsg = "文件读写异常,请稍后重试";
                }

                InfoLog.write("PerformDownload发生异常: " + ex.Message, true);
                nRet = -1;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Flush();
                    fileStream.Close();
                }

                if (stream != null)
                {
                    stream.Close();
                }

                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }

            return nRet;
        }
    }
}
