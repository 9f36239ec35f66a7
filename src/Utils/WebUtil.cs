/*
 * Wraps HttpWebRequest calls for the task code: a general request helper, a file download, a
 * header lookup, a length probe and several task-status reports. WebMessageEx is the core of the
 * reports. Each report that sends a request builds a URL and a form or JSON body, sends it through
 * WebMessageEx, then deserializes the reply into SuccessInfo and treats a false success field as
 * failure. For https URLs, WebMessageEx, DownloadFile and GetOssInfo install CheckValidationResult
 * as the certificate callback on the static ServicePointManager, so that setting is shared by
 * every request in the process. Methods returning int use 0 for success, 1 or 17 for a missing
 * argument and 4 for any other failure.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Security;
using System.IO;
using System.Windows.Forms;
using ElneTor.Utils;
using ElneTor.Entities;
using ElneTor.Views;
using System.IO.Compression;
using System.Web;

namespace ElneTor.Utils
{
    public class WebUtil
    {
        /// <summary>
        /// Certificate callback that accepts a server certificate only when SslPolicyErrors is
        /// None. Any name or chain error fails the TLS handshake, and the request then throws a
        /// WebException.
        /// </summary>
        private static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        #region Webconnect Ex
        /// <summary>
        /// Sends one request. On success it returns 0 with the decoded body in retJson. On failure
        /// it returns 4 with retJson emptied, errMsg set to the exception message and the URL
        /// logged. Every failure, from building the request to reading the reply, lands in the
        /// single catch. This includes HTTP error statuses, which GetResponse raises as
        /// WebException. nTimeOut is in milliseconds, and encoding both labels the request charset
        /// and decodes the response.
        /// </summary>
        public static int WebMessageEx(string url, string cookieInfo, ref string retJson, ref string errMsg
            , string method = "GET", string content = "", int nTimeOut = 10000, string encoding = "utf-8", string paramName = "")
        {         
            int ret = 0;

            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;
            try
            {
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    // The callback is set on the static ServicePointManager, so it replaces any
                    // callback installed elsewhere and also applies to later requests in the
                    // process.
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                    httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
                    // HTTPS requests here go out as HTTP/1.0, while plain http keeps the default
                    // protocol version.
                    httpWebRequest.ProtocolVersion = HttpVersion.Version10;
                }
                else
                {
                    httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
                }
                httpWebRequest.Method = method;
                //如果不设定客户端的Accept，会默认是text/html类型。代表客户端可接受的数据类型  
                httpWebRequest.Accept = "application/json, text/javascript, */*; q=0.01";
                // The charset is named as "charset=". For example, encoding "utf-8" gives
                // "application/x-www-form-urlencoded; charset=UTF-8".
                httpWebRequest.ContentType = "application/x-www-form-urlencoded; ";
                // With an empty encoding the Content-Type ends in "; " and carries no charset.
                if (!string.IsNullOrEmpty(encoding))
                {
                    httpWebRequest.ContentType += "charset=" + encoding.ToUpper();
                }
                //设置不使用代理
                httpWebRequest.Proxy = null;
                // Milliseconds, covering GetRequestStream and GetResponse; callers here pass 3 s
                // to 300 s.
                httpWebRequest.Timeout = nTimeOut;
                //客户端代表自己类型，如何设定客户端如果不设定，默认没有此选项
                httpWebRequest.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/35.0.1916.153 Safari/537.36";
                //客户端请求保持活动状态  
                httpWebRequest.KeepAlive = true;
                httpWebRequest.Headers.Add("Accept-Language", "zh-CN,zh;q=0.8");
                
                // No Cookie header is sent for a null or empty cookieInfo.
                if (!string.IsNullOrEmpty(cookieInfo))
                {
                    httpWebRequest.Headers.Add("Cookie", cookieInfo);
                }
                //请求参数  
                byte[] data = null;
                StringBuilder sb = new StringBuilder();
                // A body is written only for non-empty content, whatever the method. It must be
                // written and its stream closed before GetResponse, because the request is sent
                // from that stream.
                if (!string.IsNullOrEmpty(content))
                {
                    // The body is always UTF-8 bytes, whatever the encoding argument says. That
                    // argument only labels the charset and decodes the reply.
                    if (string.IsNullOrEmpty(paramName))
                    {
                        data = Encoding.UTF8.GetBytes(content);
                    }
                    else
                    {
                        // With paramName the body becomes a single form field: paramName "data"
                        // and content "abc" give "data=abc", which is 8 bytes. content is sent as
                        // given, without URL-encoding.
                        data = Encoding.UTF8.GetBytes(paramName + "=" + content);
                    }
                    // ContentLength is the UTF-8 byte count, not the character count; one Chinese
                    // character, for example, counts as 3 bytes.
                    httpWebRequest.ContentLength = data.Length;
                    //指定请求Stream  
                    Stream requestStream = httpWebRequest.GetRequestStream();
                    //写入请求信息  
                    requestStream.Write(data, 0, data.Length);
                    requestStream.Close();
                }
                //获取数据
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                Stream responseStream = httpWebResponse.GetResponseStream();
                //获取内容编码
                String contentEncoding = httpWebResponse.ContentEncoding;
                // Only gzip is unwrapped; any other Content-Encoding is read as the raw bytes
                // received.
                if (contentEncoding.ToLower().Contains("gzip"))
                {
                    responseStream = new GZipStream(responseStream, CompressionMode.Decompress);
                }
                if (responseStream == null)
                {
                    throw new Exception("读取流失败!" + url);
                }
                // The body is decoded with the encoding argument, not with the charset the server
                // declares.
                StreamReader sr = new StreamReader(responseStream, Encoding.GetEncoding(encoding));//指定编码获取数据内容 
                retJson = sr.ReadToEnd();
                sr.Close();
                responseStream.Close();
            }
            catch (Exception ex)
            {
                // 4 is the only failure code from this method; callers test the result for
                // non-zero.
                ret = 4;
                retJson = string.Empty;
                errMsg = ex.Message;
                InfoLog.write(url + ": " + errMsg);
            }
            finally
            {
                // Closing the response in finally frees the kept-alive connection even when
                // reading the body failed.
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }
            return ret;
        }        
        #endregion

        #region file download
        /// <summary>
        /// Copies remotePath into localPath, overwriting an existing file. Returns true when the
        /// copy ends normally. On any exception it returns false and deletes the partly written
        /// file; only a failed delete is logged.
        /// </summary>
        public static bool DownloadFile(string remotePath, string localPath, string cookie)
        {
            bool ret = true;
            
            FileStream fs = null;
            
            HttpWebResponse httpWebResponse = null;
            HttpWebRequest httpWebRequest = null;

            Stream fromStream = null;
            // The copy buffer holds 32768 bytes. Each Read returns up to that many, and a return
            // of 0 marks the end of the body.
            byte[] buff = new byte[32 * 1024];
            long totalSize = 0; //totalSize表示读取的数据总数
            int iCbSize = 0;

            // This flag tells finally to delete localPath. Only the catch sets it, so a normal end
            // keeps the file.
            bool hasException = false;

            try
            {
                /*创建request请求*/
                if (remotePath.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    // As in WebMessageEx, https requests swap in the process-wide certificate
                    // callback and use HTTP/1.0.
                    ServicePointManager.ServerCertificateValidationCallback =
                        new RemoteCertificateValidationCallback(CheckValidationResult); 
                    httpWebRequest = WebRequest.Create(remotePath) as HttpWebRequest;
                    httpWebRequest.ProtocolVersion = HttpVersion.Version10;
                }
                else
                {
                    httpWebRequest = WebRequest.Create(remotePath) as HttpWebRequest;
                }
                if (!string.IsNullOrEmpty(cookie))
                {
                    httpWebRequest.Headers.Add("Cookie", cookie);
                }
                httpWebRequest.Proxy = null; //设置不使用代理
                // 2000 ms limit for GetResponse. Reads of the body are bounded by
                // ReadWriteTimeout, which keeps its default here.
                httpWebRequest.Timeout = 2000;
                //打开文件流
                fs = new FileStream(localPath, FileMode.Create, FileAccess.Write);
                // localPath is already created or truncated at this point, so a failure here
                // leaves an empty file that finally deletes.
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse(); //获取响应 
                fromStream =  httpWebResponse.GetResponseStream();//打开流

                //循环，如果读取完成，则BytesSize的值会等于0.
                while (fromStream != null && (iCbSize = fromStream.Read(buff, 0, buff.Length)) > 0)
                {
                    // Only the iCbSize bytes just read are written, so a short last chunk copies
                    // no stale bytes left in the buffer.
                    fs.Write(buff, 0, iCbSize);
                    totalSize += iCbSize; 
                }
            }
            catch (Exception ex)
            {                
                hasException = true;
                ret = false;
            }
            finally 
            {
                // The file stream is flushed and closed before the delete below, because an open
                // handle on localPath would make File.Delete fail.
                if (fs != null)
                {
                    fs.Flush();
                    fs.Close();
                }
                if (fromStream!=null)
                {
                    fromStream.Close();
                }
                if (httpWebResponse!=null)
                {
                    httpWebResponse.Close();
                }
                if (hasException)
                { 
                    //删除文件
                    try
                    {
                        File.Delete(localPath);
                    }
                    catch (Exception ex)
                    {
                        InfoLog.write("File.Delete发生异常: " + ex.Message);
                    }
                }
            }
            return ret;
        }
        #endregion 

        /// <summary>
        /// 获取Osskey
        /// </summary>
        /// <param name="ossInfoUrl"></param>
        /// <param name="cookieInfo"></param>
        /// <param name="ossAccessKeyId"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static int GetOssInfo(string ossInfoUrl, string cookieInfo, ref string ossAccessKeyId, ref string errMsg)
        {
            // A null or empty URL returns 1 with errMsg "ErrorNullParameters" and sends nothing.
            if (string.IsNullOrEmpty(ossInfoUrl))
            {
                errMsg = "ErrorNullParameters";
                return 1;//参数错误
            }
            int ret = 0;
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;
            Stream responseStream = null;
            try
            {
                // The do/while makes a single pass. break leaves early with ret 4, and a pass that
                // reaches the end has ret 0, which ends the loop.
                do
                {
                    if (ossInfoUrl.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                    {
                        ServicePointManager.ServerCertificateValidationCallback = 
                            new RemoteCertificateValidationCallback(CheckValidationResult);
                        httpWebRequest = WebRequest.Create(ossInfoUrl) as HttpWebRequest;
                        httpWebRequest.ProtocolVersion = HttpVersion.Version10;
                    }
                    else
                    {
                        httpWebRequest = WebRequest.Create(ossInfoUrl) as HttpWebRequest;
                    }
                    // KeepAlive is off and no Timeout is set, so the HttpWebRequest default of 100
                    // seconds applies.
                    httpWebRequest.KeepAlive = false;
                    httpWebRequest.Method = "GET";
                    httpWebRequest.Proxy = null;
                    //添加cookie信息
                    httpWebRequest.Headers.Add("Cookie", cookieInfo);

                    // Only the response headers are used; the body stream is opened but never
                    // read.
                    httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
                    if (httpWebResponse == null)
                    {
                        ret = 4;//操作异常
                        break;
                    }
                    responseStream = httpWebResponse.GetResponseStream();
                    if (responseStream == null)
                    {
                        //客户端链接服务器被拒绝
                        ret = 4;
                        break;
                    }
                    else
                    {
                        // ossAccessKeyId receives the value of the response header named ID, or
                        // null when that header is absent.
                        ossAccessKeyId = httpWebResponse.Headers["ID"];
                    }
                } while (ret != 0);
            }
            catch (System.Exception ex)
            {
                // errMsg is appended to, not replaced, so any text the caller already put there
                // stays in front.
                errMsg += ex.Message;
                ret = 4;
            }
            finally
            {
                if (responseStream != null)
                {
                    responseStream.Close();
                }
                // The request is aborted after its stream is closed, and the response is closed
                // last to release the connection.
                if (httpWebRequest != null)
                {
                    httpWebRequest.Abort();
                }
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads the whole stream as UTF-8 text in 256-character chunks and returns it. A null
        /// stream returns an empty string, and so does any read error, which also discards the
        /// partial text. Closing the reader also closes receiveStream, so the caller must not use
        /// that stream afterwards.
        /// </summary>
        private static string GetHttpResult(Stream receiveStream)
        {
            if (receiveStream == null)
            {
                return string.Empty;
            }
            StreamReader reader = null;
            char[] buffer = new char[256];
            StringBuilder result = new StringBuilder();
            try
            {
                reader = new StreamReader(receiveStream, Encoding.GetEncoding("utf-8"));
                int count;
                while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    result.Append(buffer, 0, count);
                }
            }
            catch (Exception ex)
            {
                InfoLog.write("GetHttpResult发生异常: " + ex.Message);
                result.Length = 0;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// get the http response length
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static long GetHttpLength(string url)
        {            
            // Returns the Content-Length of a GET to url, or -1 when the server sends no
            // Content-Length. A WebException gives 0. Other exceptions reach the caller, such as
            // the UriFormatException that WebRequest.Create throws for a malformed url.
            long result = 0;
            
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;

            try
            {
                // No proxy or certificate callback is set here. The full response is requested,
                // although only its length header is used.
                httpWebRequest = (HttpWebRequest)WebRequest.Create(url);               
                httpWebRequest.Timeout = 5000;
                //响应数据
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();                
                result = httpWebResponse.ContentLength;
            }
            catch (WebException ex)
            {
                result = 0;
            }
            finally
            {
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
                if (httpWebRequest != null)
                {
                    httpWebRequest.Abort();
                }
            }
            return result;
        }        

        /// <summary>
        /// Reports one upload task's file and status to its ConfirmTaskFileInfo URL and checks the
        /// JSON reply. A null panel returns 17 with errMsg set, any failure returns 4, and 0 means
        /// the server answered with success true. A method of "get", in any case, puts the fields
        /// in the query string; any other value sends them as a form POST.
        /// </summary>
        public static int UpdateTaskStatus(UcTaskPanel panel, ref string errMsg, string method = "post")
        {
            if (panel == null)
            {
                errMsg = "panel is null";
                return 17;
            }
            int ret = 0;
            string content = string.Empty;
            // These are the POST fields. task_id carries TaskUniqueId and file_id carries
            // TaskFileId. The GET form instead sends TaskUniqueId as file_id and the status as
            // task_status rather than file_status.
            string contentTemplate = "task_id={0}&file_id={1}&file_name={2}&ext_name={3}&file_size={4}&file_status={5}";
            string type = string.Empty;
            try
            {
                string confirmTaskFileInfo = string.Empty;
                if (!panel.UcTaskInfo.ConfirmTaskFileInfo.StartsWith("https://"))
                {
                    confirmTaskFileInfo = panel.UcTaskInfo.ConfirmTaskFileInfo.StartsWith("http://")
                    ? panel.UcTaskInfo.ConfirmTaskFileInfo : "http://" + panel.UcTaskInfo.ConfirmTaskFileInfo;
                }
                else
                {
                    confirmTaskFileInfo = panel.UcTaskInfo.ConfirmTaskFileInfo;
                }
                // Status code sent to the server: executing gives 1, finished gives 2, deleted
                // gives 3, and any other status gives 0.
                if (panel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId)
                {
                    type = "1";
                }
                else if (panel.UcTaskInfo.StatusId == HelperConfig.FinishedStatusId)
                {
                    type = "2";
                }
                else if (panel.UcTaskInfo.StatusId == HelperConfig.TaskDeletedStatusId)
                {
                    type = "3";
                }
                else
                {
                    type = "0";
                }
                string retJson = string.Empty;
                if (string.Compare(method, "get", ignoreCase: true) == 0)
                {
                    //1.URL拼接方式
                    if (confirmTaskFileInfo.IndexOf("?") == -1)
                    {
                        confirmTaskFileInfo += "?file_id=" + panel.UcTaskInfo.TaskUniqueId;
                    }
                    else
                    {
                        confirmTaskFileInfo += (confirmTaskFileInfo.EndsWith("?") || confirmTaskFileInfo.EndsWith("&") ? "" : "&") + "file_id=" + panel.UcTaskInfo.TaskUniqueId;
                    }
                    // The name is split at its last dot: "report.v2.pdf" gives file_name
                    // "report.v2" and ext_name "pdf", both URL-encoded. A name without a dot makes
                    // LastIndexOf return -1 and Substring throw, so the call ends with 4.
                    confirmTaskFileInfo += "&file_name=" + HttpUtility.UrlEncode(panel.UcTaskInfo.TaskFileName.Substring(0, panel.UcTaskInfo.TaskFileName.LastIndexOf(".")));
                    confirmTaskFileInfo = confirmTaskFileInfo + "&file_size=" + panel.UcTaskInfo.UDTotal;
                    confirmTaskFileInfo += "&ext_name=" + HttpUtility.UrlEncode(panel.UcTaskInfo.TaskFileName.Substring(panel.UcTaskInfo.TaskFileName.LastIndexOf(".") + 1));
                    confirmTaskFileInfo += "&task_status=" + type;
                    InfoLog.write("提交新建上传任务信息, url: " + confirmTaskFileInfo);
                    // A non-zero result from WebMessageEx becomes an exception, so all failure
                    // paths meet in the one catch; errMsg keeps WebMessageEx's message.
                    if (WebMessageEx(confirmTaskFileInfo, panel.UcTaskInfo.CookieInfo, ref retJson, ref errMsg, "GET", "", nTimeOut: 10000) != 0)
                    {
                        throw new System.Exception("提交新建上传任务信息失败: " + errMsg);
                    }
                }
                else
                {
                    //2.POST提交
                    {
                        // The name is split at its last dot as in the GET form. Only the two name
                        // parts are URL-encoded; the ids and UDTotal go in as their plain string
                        // form.
                        content = string.Format(contentTemplate, panel.UcTaskInfo.TaskUniqueId
                        , panel.UcTaskInfo.TaskFileId
                        , HttpUtility.UrlEncode(panel.UcTaskInfo.TaskFileName.Substring(0, panel.UcTaskInfo.TaskFileName.LastIndexOf(".")))
                        , HttpUtility.UrlEncode(panel.UcTaskInfo.TaskFileName.Substring(panel.UcTaskInfo.TaskFileName.LastIndexOf(".") + 1))
                        , panel.UcTaskInfo.UDTotal
                        , type);
                    }
                    InfoLog.write("提交新建上传任务信息, content: " + content);
                    if (WebMessageEx(confirmTaskFileInfo, panel.UcTaskInfo.CookieInfo, ref retJson, ref errMsg, "POST", content
                        , nTimeOut: 10000) != 0)
                    {
                        throw new System.Exception("提交新建上传任务信息失败: " + errMsg);
                    }
                }

                InfoLog.write("提交新建上传任务信息, json: " + retJson);
                SuccessInfo successInfo = null;
                object jsonResultInfo = null;
                // The reply must deserialize into SuccessInfo. A false success field raises an
                // exception whose text, including the server's info, is only logged, so errMsg is
                // not set from it.
                if (SerializeUtils.Deserialize(retJson, typeof(SuccessInfo), ref jsonResultInfo, ref errMsg) != 0)
                {
                    throw new System.Exception("序列化新建上传任务返回json异常: " + errMsg);
                }
                successInfo = (jsonResultInfo as SuccessInfo);
                if (!successInfo.success)
                {
                    throw new System.Exception("新建上传任务信息失败: " + successInfo.info);
                }
            }
            catch (System.Exception ex)
            {
                // Every failure path ends here: the message is logged and 4 is returned.
                ret = 4;
                InfoLog.write(ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Sends the same report as the UcTaskPanel overload but reads the fields straight from a
        /// TaskInfo. The two overloads build identical requests, so a change to the format belongs
        /// in both.
        /// </summary>
        public static int UpdateTaskStatus(Entities.TaskInfo info, ref string errMsg, string method = "post")
        {
            if (info == null)
            {
                errMsg = "panel is null";
                return 17;
            }
            int ret = 0;
            string content = string.Empty;
            string contentTemplate = "task_id={0}&file_id={1}&file_name={2}&ext_name={3}&file_size={4}&file_status={5}";
            string type = string.Empty;
            try
            {
                string confirmTaskFileInfo = string.Empty;
                if (!info.ConfirmTaskFileInfo.StartsWith("https://"))
                {
                    confirmTaskFileInfo = info.ConfirmTaskFileInfo.StartsWith("http://")
                    ? info.ConfirmTaskFileInfo : "http://" + info.ConfirmTaskFileInfo;
                }
                else
                {
                    confirmTaskFileInfo = info.ConfirmTaskFileInfo;
                }
                if (info.StatusId == HelperConfig.ExecutingStatusId)
                {
                    type = "1";
                }
                else if (info.StatusId == HelperConfig.FinishedStatusId)
                {
                    type = "2";
                }
                else if (info.StatusId == HelperConfig.TaskDeletedStatusId)
                {
                    type = "3";
                }
                else
                {
                    type = "0";
                }
                string retJson = string.Empty;
                if (string.Compare(method, "get", ignoreCase: true) == 0)
                {
                    //1.URL拼接方式
                    if (confirmTaskFileInfo.IndexOf("?") == -1)
                    {
                        confirmTaskFileInfo += "?file_id=" + info.TaskUniqueId;
                    }
                    else
                    {
                        confirmTaskFileInfo += (confirmTaskFileInfo.EndsWith("?") || confirmTaskFileInfo.EndsWith("&") ? "" : "&") + "file_id=" + info.TaskUniqueId;
                    }
                    confirmTaskFileInfo += "&file_name=" + HttpUtility.UrlEncode(info.TaskFileName.Substring(0, info.TaskFileName.LastIndexOf(".")));
                    confirmTaskFileInfo = confirmTaskFileInfo + "&file_size=" + info.UDTotal;
                    confirmTaskFileInfo += "&ext_name=" + HttpUtility.UrlEncode(info.TaskFileName.Substring(info.TaskFileName.LastIndexOf(".") + 1));
                    confirmTaskFileInfo += "&task_status=" + type;
                    InfoLog.write("提交新建上传任务信息, url: " + confirmTaskFileInfo);
                    if (WebMessageEx(confirmTaskFileInfo, info.CookieInfo, ref retJson, ref errMsg, "GET", "", nTimeOut: 10000) != 0)
                    {
                        throw new System.Exception("提交新建上传任务信息失败: " + errMsg);
                    }
                }
                else
                {
                    //2.POST提交
                    {
                        content = string.Format(contentTemplate, info.TaskUniqueId
                        , info.TaskFileId
                        , HttpUtility.UrlEncode(info.TaskFileName.Substring(0, info.TaskFileName.LastIndexOf(".")))
                        , HttpUtility.UrlEncode(info.TaskFileName.Substring(info.TaskFileName.LastIndexOf(".") + 1))
                        , info.UDTotal
                        , type);
                    }
                    InfoLog.write("提交新建上传任务信息, content: " + content);
                    if (WebMessageEx(confirmTaskFileInfo, info.CookieInfo, ref retJson, ref errMsg, "POST", content
                        , nTimeOut: 10000) != 0)
                    {
                        throw new System.Exception("提交新建上传任务信息失败: " + errMsg);
                    }
                }

                InfoLog.write("提交新建上传任务信息, json: " + retJson);
                SuccessInfo successInfo = null;
                object jsonResultInfo = null;
                if (SerializeUtils.Deserialize(retJson, typeof(SuccessInfo), ref jsonResultInfo, ref errMsg) != 0)
                {
                    throw new System.Exception("序列化新建上传任务返回json异常: " + errMsg);
                }
                successInfo = (jsonResultInfo as SuccessInfo);
                if (!successInfo.success)
                {
                    throw new System.Exception("新建上传任务信息失败: " + successInfo.info);
                }
            }
            catch (System.Exception ex)
            {
                ret = 4;
                InfoLog.write(ex.Message);                
            }
            return ret;
        }

        /// <summary>
        /// 重置任务状态
        /// </summary>
        /// <param name="info"></param>
        /// <param name="content"></param>
        /// <param name="errMsg"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public static int UpdateTaskStatusEx(Entities.TaskInfo info, ref string content, ref string errMsg, string method = "post")
        {
            // Builds a single form field, jsonStr, holding JSON and posts it. A finished task
            // reports to ConfirmStatusInfo with its CallBackParams plus resInfoJson. Any other
            // task posts to ConfirmTaskFileInfo only when UploadOrDownload is true and Type is "2"
            // or "3"; every other case returns 0 without sending anything. content receives the
            // built text only on failure.
            if (info == null)
            {
                errMsg = "panel is null";
                return 17;
            }
            int ret = 0;
            string jsonContent = string.Empty;
            try
            {
                string confirmStatusUrl = string.Empty;
                // WebMessageEx gets no paramName, so this prefix is written here; the JSON after it
                // is URL-encoded once it is complete.
                jsonContent += "jsonStr=";
                if (info.StatusId == HelperConfig.FinishedStatusId)
                {
                    if (!info.ConfirmStatusInfo.StartsWith("https://"))
                    {
                        confirmStatusUrl = info.ConfirmStatusInfo.StartsWith("http://")
                        ? info.ConfirmStatusInfo : "http://" + info.ConfirmStatusInfo;
                    }
                    else
                    {
                        confirmStatusUrl = info.ConfirmStatusInfo;
                    }

                    // CallBackParams is taken as JSON object text. Its closing brace is cut so
                    // resInfoJson joins as another member, and the final brace is restored below.
                    // CallBackParams {"a":"1"}, file 7, "x.txt", 100 bytes give the JSON
                    // {"a":"1","resInfoJson":[{"file_id":"7","file_name":"x.txt","size":"100"}]}.
                    jsonContent += info.CallBackParams;
                    //任务结束前添加请求参数resInfoJson
                    if (jsonContent.EndsWith("}"))
                    {
                        jsonContent = jsonContent.Substring(0, jsonContent.Length - 1);
                    }
                    if (!jsonContent.EndsWith(","))
                    {
                        jsonContent += ",";
                    }
                    jsonContent += @"""resInfoJson"":[";
                    jsonContent += @"{";
                    jsonContent += string.Format("\"file_id\":\"{0}\",", info.TaskFileId);
                    jsonContent += string.Format("\"file_name\":\"{0}\",", HttpUtility.JavaScriptStringEncode(info.TaskFileName));
                    jsonContent += string.Format("\"size\":\"{0}\",", info.UDTotal);
                    // The size line always leaves a trailing comma, so this cut always runs and
                    // the file object closes without an empty member.
                    if (jsonContent.EndsWith(","))
                    {
                        jsonContent = jsonContent.Substring(0, jsonContent.Length - 1);
                    }
                    jsonContent += @"}";
                    // The trailing comma after "]" is removed by the shared tail below before the
                    // final brace is added.
                    jsonContent += @"],";
                }
                else
                {
                    // An unfinished task with Type "1" or UploadOrDownload false returns 0 here.
                    // Nothing is sent and content is left untouched.
                    if (info.Type == "1" || !info.UploadOrDownload)
                    {
                        return ret;
                    }
                    if (info.Type == "2" || info.Type == "3")
                    {
                        if (!info.ConfirmTaskFileInfo.StartsWith("https://"))
                        {
                            confirmStatusUrl = info.ConfirmTaskFileInfo.StartsWith("http://")
                                ? info.ConfirmTaskFileInfo : "http://" + info.ConfirmTaskFileInfo;
                        }
                        else
                        {
                            confirmStatusUrl = info.ConfirmTaskFileInfo;
                        }

                        // This branch opens a fresh object and does not use CallBackParams. For
                        // example, TaskUniqueId 5, file 7 "x.txt" of 100 bytes, UploadType u and
                        // Type "2", not deleted, give
                        // {"obj_id_int":"5","del_upload_list":[],"add_upload_list":[{"file_id":"7","file_name":"x.txt","size":"100","upload_type":"u","type":"2"}]}.
                        jsonContent += "{";
                        jsonContent += "\"obj_id_int\":";
                        jsonContent += string.Format("\"{0}\",", info.TaskUniqueId);
                        //如果是手动取消的任务
                        if (info.StatusId == HelperConfig.TaskDeletedStatusId)
                        {
                            // A deleted task lists the file under del_upload_list and leaves
                            // add_upload_list empty; any other status does the reverse.
                            jsonContent += "\"add_upload_list\":[],";
                            jsonContent += "\"del_upload_list\":[";
                        }
                        else
                        {
                            jsonContent += "\"del_upload_list\":[],";
                            jsonContent += "\"add_upload_list\":[";
                        }
                        jsonContent += @"{";
                        jsonContent += string.Format("\"file_id\":\"{0}\",", info.TaskFileId);
                        // JavaScriptStringEncode escapes quotes and backslashes in the name so it
                        // stays a valid JSON string. The other values are inserted as they are.
                        jsonContent += string.Format("\"file_name\":\"{0}\",", HttpUtility.JavaScriptStringEncode(info.TaskFileName));
                        jsonContent += string.Format("\"size\":\"{0}\",", info.UDTotal);
                        jsonContent += string.Format("\"upload_type\":\"{0}\",", info.UploadType);
                        jsonContent += string.Format("\"type\":\"{0}\"", info.Type);
                        jsonContent += @"}";
                        jsonContent += @"],";
                    }
                    else
                    {
                        return ret;
                    }
                }
                // Both branches end in "],". The comma is dropped and one closing brace is added,
                // which also restores the brace cut from CallBackParams.
                if (jsonContent.EndsWith(","))
                {
                    jsonContent = jsonContent.Substring(0, jsonContent.Length - 1);
                }
                jsonContent += "}";
                // Only the JSON after the prefix is URL-encoded. The body therefore stays one form
                // field, which a form parser decodes back to the JSON text.
                jsonContent = "jsonStr=" + HttpUtility.UrlEncode(jsonContent.Substring("jsonStr=".Length));

                string retJson = string.Empty;
                // This call uses a 60 s timeout, against 10 s for the other task reports.
                if (WebMessageEx(confirmStatusUrl, info.CookieInfo, ref retJson, ref errMsg, "POST", jsonContent
                        , nTimeOut: 60000) != 0)
                {
                    throw new System.Exception("提交新建上传任务信息失败: " + errMsg);
                }
                InfoLog.write("提交新建上传任务信息, json: " + retJson);
                SuccessInfo successInfo = null;
                object jsonResultInfo = null;
                if (SerializeUtils.Deserialize(retJson, typeof(SuccessInfo), ref jsonResultInfo, ref errMsg) != 0)
                {
                    throw new System.Exception("序列化新建上传任务返回json异常: " + errMsg);
                }
                successInfo = (jsonResultInfo as SuccessInfo);
                if (!successInfo.success)
                {
                    throw new System.Exception("新建上传任务信息失败: " + successInfo.info);
                }
            }
            catch (System.Exception ex)
            {
                ret = 4;
                // After encoding, content holds the full jsonStr= form. If the failure came
                // earlier, it holds the unencoded text built so far.
                content = jsonContent;
                InfoLog.write(ex.Message);
            }
            return ret;
        }

        //此方法发送为注塑规则中验证失败的任务集合
        public static int UpdateTaskFileInfo(Entities.TaskInfo info, string file_ids, ref string errMsg)
        {
            // Posts task_id and the file_ids string to ConfirmStatusInfo and checks the
            // SuccessInfo reply. It returns 17 for null info, 4 on any failure and 0 on success.
            if (info == null)
            {
                errMsg = "info is null";
                return 17;
            }
            int ret = 0;
            string content = string.Empty;
            // file_ids goes into the body as given, without URL-encoding, so its format and
            // escaping are up to the caller.
            string contentTemplate = "task_id={0}&file_ids={1}";
            try
            {
                string confirmInjectionInfo = string.Empty;
                if (!info.ConfirmStatusInfo.StartsWith("https://"))
                {
                    confirmInjectionInfo = info.ConfirmStatusInfo.StartsWith("http://")
                    ? info.ConfirmStatusInfo : "http://" + info.ConfirmStatusInfo;
                }
                else
                {
                    confirmInjectionInfo = info.ConfirmStatusInfo;
                }
                string retJson = string.Empty;
                //POST提交
                {
                    content = string.Format(contentTemplate, info.TaskUniqueId
                    , file_ids);
                }
                InfoLog.write("提交新建上传任务信息, content: " + content);
                if (WebMessageEx(confirmInjectionInfo, info.CookieInfo, ref retJson, ref errMsg, "POST", content
                    , nTimeOut: 10000) != 0)
                {
                    throw new System.Exception("提交新建上传任务信息失败: " + errMsg);
                }
                InfoLog.write("提交新建上传任务信息, json: " + retJson);
                SuccessInfo successInfo = null;
                object jsonResultInfo = null;
                if (SerializeUtils.Deserialize(retJson, typeof(SuccessInfo), ref jsonResultInfo, ref errMsg) != 0)
                {
                    throw new System.Exception("序列化新建上传任务返回json异常: " + errMsg);
                }
                successInfo = (jsonResultInfo as SuccessInfo);
                if (!successInfo.success)
                {
                    throw new System.Exception("新建上传任务信息失败: " + successInfo.info);
                }
            }
            catch (System.Exception ex)
            {
                ret = 4;
                InfoLog.write(ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Sends a request fully described by a TaskStatusInfo. Its URL, cookie, method and body
        /// reach WebMessageEx unchanged, with no scheme added and a 3 s timeout. It returns 17 for
        /// null, 4 on a failed request or a false success, and 0 otherwise.
        /// </summary>
        public static int UpdateTaskStatusEx(TaskStatusInfo statusInfo, ref string errMsg)
        {
            if (statusInfo == null)
            {
                errMsg = @"空的参数<statusInfo>";
                return 17;
            }
            int ret = 0;
            try
            {
                string retJson = string.Empty;
                if (WebMessageEx(statusInfo.StatusUrl, statusInfo.CookieInfo, ref retJson, ref errMsg
                    , statusInfo.Method, statusInfo.Content, nTimeOut: 3000) != 0)
                {
                    throw new System.Exception("提交任务状态信息失败: " + errMsg);
                }
                InfoLog.write("提交任务状态信息, json: " + retJson);
                SuccessInfo successInfo = null;
                object jsonResultInfo = null;
                if (SerializeUtils.Deserialize(retJson, typeof(SuccessInfo), ref jsonResultInfo, ref errMsg) != 0)
                {
                    throw new System.Exception("序列化提交任务状态信息返回json异常: " + errMsg);
                }
                successInfo = (jsonResultInfo as SuccessInfo);
                if (!successInfo.success)
                {
                    throw new System.Exception("提交任务状态信息失败: " + successInfo.info);
                }
            }
            catch (System.Exception ex)
            {
                InfoLog.write("以TaskStatusInfo实例进行状态上报异常： " + ex.Message);
                ret = 4;
            }
            return ret;
        }
    }
}
