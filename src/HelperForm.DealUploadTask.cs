/*
 * Runs one upload task from start to end on a worker thread and leaves its final status in the
 * task record. A task that is not started or already executing first tries an instant-upload
 * lookup keyed by the file's MD5 hash. If no usable file id comes back, the file goes through
 * object storage, FTP or an SFTP thread on the panel, with retries driven by Config.RetryMaxTimes
 * and Config.RetryInterval and cut short by EventRetryWaitFor. A finished task is reported to the
 * server, and a report that fails is queued in StatusInfos for later delivery. Other threads share
 * the panel and read or change its StatusId during the run, and the database write at the end is
 * serialised with lockDbOperation.
 */
namespace ElneTor
{
    #region 引用

    using System;
    using System.Data;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Security.Cryptography;
    using System.Text;
    using System.Web;
    using System.Windows.Forms;
    using ElneTor.Entities;
    using ElneTor.Utils;
    using static ElneTor.Utils.DeleUtils;
    using ElneTor.Views;
    using Ionic.Zip;
    using Amib.Threading;

    #endregion

    public partial class HelperForm : Form
    {
        #region 辅助方法

        #region 线程工作方法

        /// <summary>
        /// 处理任务线程
        /// </summary>
        public object WorkerThreadDealUploadTask(object obj)
        {
            // One message buffer is passed by ref or out to every helper call below, so it holds
            // the last error written by any of them; that is what ends up in logs and in
            // panel.ErrMsg.
            string errMsg = string.Empty;
            // Declared outside the try so that the catch and finally blocks can use it; it stays
            // null when the argument is not a UcTaskPanel, and then neither block touches any
            // task.
            UcTaskPanel panel = null;
            // True only when the instant-upload lookup returned a usable file id; it makes the
            // method skip the transfer entirely and later marks the task as SecTransfered.
            bool bUseSecTransfer = false;

            try
            {
                #region
                // The as-cast yields null for any other argument type, and the exception thrown
                // just below reaches the outer catch, which only logs because panel is null.
                panel = obj as UcTaskPanel;
                if (panel == null)
                {
                    throw new Exception("面板对象为空");
                }

                // A task that has not started is promoted to executing here. Any other status,
                // such as paused or deleted, skips all transfer work, but the finally block below
                // still clears Queueing and saves the task.
                if (panel.UcTaskInfo.StatusId == HelperConfig.NotStartStatusId)
                {
                    panel.UcTaskInfo.StatusId = HelperConfig.ExecutingStatusId;
                }

                // Checked again after the promotion above, so a task that was already executing
                // when this method started runs through the same transfer path as a newly started
                // one.
                if (panel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId)
                {
                    try
                    {
                        // Turning the timer on can throw. The failure is only logged so that the
                        // transfer can still go ahead.
                        panel.timerShowUpdate.Enabled = true;
                    }
                    catch (Exception e)
                    {
                        InfoLog.write("panel 的timer为空: " + e.Message);
                    }
                    #region 执行秒传 一般客户端不会用这个功能

                    string secTransferUrl = panel.UcTaskInfo.FinishTransferAtOnce;
                    // The instant-upload check is optional. Every failure along this path only
                    // logs, leaves bUseSecTransfer false, and the normal upload below runs
                    // instead.
                    if (string.IsNullOrEmpty(secTransferUrl))
                    {
                        InfoLog.write("秒传接口为空");
                    }
                    else
                    {
                        // 以http://开头 
                        if (!(secTransferUrl.StartsWith("http")))
                        {
                            secTransferUrl = "http://" + secTransferUrl;
                        }

                        // 以=结尾 
                        if (!(secTransferUrl.Trim().EndsWith("=")))
                        {
                            // The trimmed URL must end with "=" because the hash is glued straight
                            // onto it; any other ending logs the URL and leaves the lookup unused.
                            InfoLog.write("秒传接口去空格后并不是以=结尾," + secTransferUrl);
                        }
                        else
                        {
                            // 获取文件md5信息
                            string fileMd5 = Md5Check.getMD5Hash(panel.UcTaskInfo.LocalFile);
                            // An empty hash, for instance when the local file cannot be read,
                            // skips the lookup and the normal upload runs.
                            if (string.IsNullOrEmpty(fileMd5))
                            {
                                InfoLog.write("未成功获取文件md5信息," + panel.UcTaskInfo.LocalFile);
                            }
                            else
                            {
                                // Trim removes trailing whitespace before the hash is appended, so
                                // the "=" check above and the final URL agree.
                                secTransferUrl = secTransferUrl.Trim() + fileMd5;
                                InfoLog.write("成功获取文件md5信息," + fileMd5);

                                // 获取秒传信息
                                string ret = string.Empty;
                                // A non-zero return means the GET failed; the task cookie is sent
                                // with the request, and on success ret receives the response body.
                                if (WebUtil.WebMessageEx(secTransferUrl, panel.UcTaskInfo.CookieInfo, ref ret, ref errMsg, "GET") != 0)
                                {
                                    InfoLog.write("获取秒传信息失败," + secTransferUrl + " " + errMsg);
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(ret))
                                    {
                                        InfoLog.write("获取秒传信息返回空," + secTransferUrl + " " + errMsg);
                                    }
                                    else
                                    {
                                        InfoLog.write("获取秒传信息返回为: " + ret);
                                        // 序列化
                                        object serReturnValue = null;
                                        SecTransferInfo info = null;
                                        // Deserialize returns zero on success and hands the object
                                        // back through serReturnValue; a parse failure only logs
                                        // the raw response.
                                        if (SerializeUtils.Deserialize(ret, typeof(SecTransferInfo), ref serReturnValue, ref errMsg) != 0)
                                        {
                                            InfoLog.write("序列化json出错," + ret + " " + errMsg);
                                        }
                                        else
                                        {
                                            // The cast result is read directly through
                                            // info.Success, and a false Success value means the
                                            // file is not known to the server, so the normal
                                            // upload runs.
                                            info = serReturnValue as SecTransferInfo;
                                            // 秒传成功
                                            if (info.Success)
                                            {
                                                // id为空
                                                if (string.IsNullOrEmpty(info.FileId))
                                                {
                                                    // An empty id cannot be reported as the task's file
                                                    // id, so the transfer goes ahead as if the lookup
                                                    // had failed.
                                                    InfoLog.write("文件上传过，但是返回的json串中代表文件id的值为空");
                                                }
                                                else if (info.FileId == "-1")
                                                {
                                                    // The value "-1" is treated the same as an empty id
                                                    // and does not finish the task.
                                                    InfoLog.write("文件上传过，但是返回的json串中代表文件id的值为-1");
                                                }
                                                else
                                                {
                                                    // With an id the task is already finished, so the
                                                    // transfer block is skipped and the completion
                                                    // report below is sent straight away.
                                                    panel.UcTaskInfo.TaskFileId = info.FileId;
                                                    // Setting the finished status here is what sends
                                                    // this task into the first completion branch after
                                                    // the transfer block.
                                                    panel.UcTaskInfo.StatusId = HelperConfig.FinishedStatusId;
                                                    bUseSecTransfer = true;
                                                }
                                            }

                                        }
                                    }
                                }
                            }

                        }
                    }

                    #endregion

                    if (bUseSecTransfer)
                    {
                        // Nothing is transferred on this path; the log records the local file and
                        // the file id that the server already holds.
                        InfoLog.write("待上传文件: " + panel.UcTaskInfo.LocalFile + ", 之前传过,ID是: " + panel.UcTaskInfo.TaskFileId);
                    }
                    else
                    {
                        // 建立连接
                        panel.Connected = false;
                        // The message delegate may not be set for every panel. The form's
                        // BeginInvoke queues it on the UI thread without waiting for it to run.
                        if (panel.deleUpdateConnMsg != null)
                        {
                            this.BeginInvoke(panel.deleUpdateConnMsg, "正在建立连接……");
                        }

                        #region 使用ftp sftp oss

                        // OssCloudOrFtp set means object storage. Otherwise Config.UseFtpOrSftp
                        // chooses FTP over SFTP.
                        if (panel.UcTaskInfo.OssCloudOrFtp)
                        {
                            string endPoint = panel.UcTaskInfo.OssInfoUrl;
                            string BucketName = string.Empty;
                            // oss服务器
                            string ossServer = panel.UcTaskInfo.OssServer;

                            #region endpoint解析


                            // 防止异常
                            int stringIndex = 0;

                            if (!(endPoint.StartsWith("https://")))
                            {
                                // A value without any scheme is left as it is before the cut at
                                // the first slash.
                                endPoint = endPoint.StartsWith("http://") ? endPoint.Substring("http://".Length) : endPoint;
                                // When no slash is found the whole remaining string is used as the
                                // endpoint.
                                if ((stringIndex = endPoint.IndexOf("/"))
                                    != -1)
                                {
                                    endPoint = endPoint.Substring(0, stringIndex);
                                }
                            }
                            else if ((stringIndex = endPoint.IndexOf("/", "https://".Length)) != -1)
                            {
                                endPoint = endPoint.Substring(0, stringIndex);
                            }


                            #endregion

                            #region oss服务器解析 用于构建buckname


                            // 去掉http://或https://
                            if (ossServer.StartsWith("http://"))
                            {
                                // The scheme is removed first so that the first dot found below
                                // belongs to the host name.
                                ossServer = ossServer.Substring("http://".Length);
                            }
                            else if (ossServer.StartsWith("https://"))
                            {
                                ossServer = ossServer.Substring("https://".Length);
                            }

                            if ((stringIndex = ossServer.IndexOf(".")) != -1)
                            {
                                BucketName = ossServer.Substring(0, stringIndex);
                            }
                            else
                            {
                                // A host with no dot has no bucket label; the exception reaches
                                // the outer catch, which pauses the task.
                                throw new Exception("不合法的oss域名");
                            }


                            // 去掉第一段 buckname
                            ossServer = ossServer.Substring(stringIndex + 1);

                            // 去掉尾部斜杠
                            if (ossServer.EndsWith("/"))
                            {
                                // Only one trailing slash is removed; in the example above
                                // ossServer ends as "region.host", the host without its bucket
                                // label.
                                ossServer = ossServer.Substring(0, ossServer.Length - 1);
                            }

                            #endregion


                            // The helper gets the server host without its bucket label together
                            // with the endpoint host worked out above; the bucket name is set
                            // separately on it further down.
                            OssHelper ds = new OssHelper(ossServer, endPoint);
                            // Both delegates point back at this form so the helper can report
                            // task-record changes and part-upload progress while it runs.
                            ds.UpdateTaskInfo = new UpdateTaskInfo(UpdateTaskInfo);
                            // ProcUpdateOssUploadInfo receives the part-upload progress, which
                            // GetMaxOssUploadPartNumber reads back on a later attempt to resume a
                            // large upload.
                            ds.DeleUpdateOssUploadInfo = new UpdateOssUploadInfo(ProcUpdateOssUploadInfo);

                            #region Oss密钥信息 如果是从命令行传过来而且为空,则获取cookie
                            // 如果cookie为空,则从任务str串里面解析一遍cookie，应该是从命令行传过来
                            if (String.IsNullOrEmpty(panel.UcTaskInfo.CookieInfo))
                            {
                                // TaskString is Base64 of UTF-8 JSON. Invalid Base64 or JSON
                                // throws here, and the outer catch pauses the task.
                                byte[] taskJsonBytes = Convert.FromBase64String(panel.UcTaskInfo.TaskString);

                                // 采用UTF-8的编码形式 
                                string taskJson = System.Text.Encoding.GetEncoding("UTF-8").GetString(taskJsonBytes);
                                // 序列化 错误信息
                                object serReturnValue = null;
                                // Stays null until the deserialisation below succeeds; a failure
                                // throws before it is used.
                                TaskStringEx taskStringEx = null;
                                // 如果序列化任务信息出错
                                if (SerializeUtils.Deserialize(taskJson, typeof(TaskStringEx), ref serReturnValue, ref errMsg) != 0)
                                {
                                    throw new Exception("序列化ResourceList信息出错: " + errMsg);
                                }

                                // A hard cast, so an object of the wrong type would throw and
                                // pause the task through the outer catch.
                                taskStringEx = (TaskStringEx)serReturnValue;


                                // When the task string carries no cookie, CookieInfo stays empty
                                // and later requests are sent without one.
                                if (taskStringEx.Cookie != null)
                                {

                                    // The cookie header is rebuilt from the task string's own
                                    // cookie fields. The person name is URL-encoded so that spaces
                                    // or non-ASCII characters cannot break the header.
                                    panel.UcTaskInfo.CookieInfo = string.Format("person_id={0}; identity_id={1}; token={2}; person_name={3};",
                                                taskStringEx.Cookie.PersonId, taskStringEx.Cookie.IdentityId, taskStringEx.Cookie.Token, HttpUtility.UrlEncode(taskStringEx.Cookie.PersonName));


                                }
                            }


                            // Set after the possible rebuild above, so the helper always sees the
                            // cookie value that the rest of this run uses.
                            ds.CookieInfo = panel.UcTaskInfo.CookieInfo;

                            // 如果已经有了授权ID,说明不是第一次,那么不要获取URL
                            if (!String.IsNullOrEmpty(panel.UcTaskInfo.UserInfoCrypted))
                            {
                                // The key comes from an earlier run of this task; it is part of
                                // the task record saved in the finally block, so a stored key
                                // skips the request below.
                                ds.OSSAccessKeyId = panel.UcTaskInfo.UserInfoCrypted;
                            }
                            else
                            {
                                #region 获取云对应的授权ID信息
                                // Only the empty or missing case is handled here; ErrMsg holds the
                                // text shown for the task, and the exception pauses it through the
                                // outer catch.
                                if (string.IsNullOrEmpty(panel.UcTaskInfo.OssInfoUrl))
                                {
                                    panel.ErrMsg = "指令信息异常！";
                                    throw new Exception("云存储信息获取url为空");
                                }
                                else
                                {
                                    string ossInfourl = panel.UcTaskInfo.OssInfoUrl;
                                    if (!(ossInfourl.StartsWith("https://") || ossInfourl.StartsWith("http://")))
                                    {
                                        ossInfourl = "http://" + ossInfourl;
                                    }

                                    string outPutStr = String.Empty;
                                    // 第一次肯定没有授权信息,我们要通过接口获取
                                    if (WebUtil.GetOssInfo(ossInfourl, panel.UcTaskInfo.CookieInfo, ref outPutStr, ref errMsg) != 0)
                                    {
                                        // 这一步不应该失败,因此 如果错误,那么会是很严重的错误
                                        panel.ErrMsg = "获取云存储信息失败！";
                                        // Without an access key no storage request can be signed,
                                        // so the task is stopped and ErrMsg gives the user-facing
                                        // reason.
                                        throw new Exception("获取云存储信息失败: " + errMsg);
                                    }


                                    // A successful call with an empty body still leaves no key, so
                                    // it is handled the same way as a failed call.
                                    if (String.IsNullOrEmpty(outPutStr))
                                    {
                                        panel.ErrMsg = "服务器接口异常,返回为空！";
                                        throw new Exception("获取云授权ID信息异常,返回为空！");
                                    }

                                    // 保存授权ID
                                    panel.UcTaskInfo.UserInfoCrypted = outPutStr;
                                    // The key is stored on the task as well as on the helper, so
                                    // the finally block saves it for later runs.
                                    ds.OSSAccessKeyId = outPutStr;
                                }
                                #endregion
                            }

                            #endregion

                            // The bucket name was taken from the storage host above; it must be
                            // set before either upload call below uses the helper.
                            ds.BucketName = BucketName;

                            #region 文件上传
                            // Files below BeginUploadPartSizeInM megabytes go up in one request,
                            // larger ones in parts; with a setting of 10 the limit is 10 * 1024 *
                            // 1024 = 10485760 bytes. index counts attempts for both retry loops.
                            try
                            {
                                // 重试次数
                                int index = 0;

                                // 文件信息
                                FileInfo fileInfo = new FileInfo(panel.UcTaskInfo.LocalFile);
                                // 文件小于大分片阀值
                                if (fileInfo.Length < HelperConfig.BeginUploadPartSizeInM * 1024 * 1024)
                                {
                                    // 已经传输大小 置为0
                                    panel.UcTaskInfo.UDCount = 0;

                                    #region 不记录历史上传字节数
                                    // 资源云端路径
                                    string remotePath = panel.UcTaskInfo.RemoteFile;
                                    if (remotePath.StartsWith("http://"))
                                    {
                                        // 去掉http://
                                        remotePath = remotePath.Substring("http://".Length);

                                        int UrlPathIndex = remotePath.IndexOf("/");
                                        if (UrlPathIndex != -1)
                                        {
                                            // 保留/ 后面地址
                                            panel.UcTaskInfo.RemoteFile = remotePath.Substring(UrlPathIndex + 1);
                                        }
                                    }

                                    // A non-negative RetryMaxTimes N allows up to N+1 attempts.
                                    // For example, 2 gives attempts with index 0, 1 and 2.
                                    if (Config.RetryMaxTimes > -1)
                                    {
                                        // 重试策略
                                        while (index <= Config.RetryMaxTimes)
                                        {
                                            // 上传文件信息
                                            if (ds.uploadFile(ref panel, panel.UcTaskInfo.LocalFile, panel.UcTaskInfo.RemoteFile, ref errMsg, string.Empty, string.Empty))
                                            {

                                                // Only this whole-file branch and the SFTP branch
                                                // set the finished status after a transfer; the
                                                // part-upload loops leave it to the byte-count check
                                                // further down.
                                                panel.UcTaskInfo.StatusId = HelperConfig.FinishedStatusId;
                                                break;
                                            }

                                            // These flags are cleared on each failure before the
                                            // wait, so the panel stops counting speed and shows no
                                            // connection while the next attempt is pending.
                                            panel.CountingSpeed = false;
                                            panel.Connected = false;

                                            // The first failure shows no retry text. Later ones
                                            // show the number of the retry that is about to
                                            // happen.
                                            if (index != 0)
                                            {
                                                if (panel.deleUpdateConnMsg != null)
                                                {
                                                    // Here the delegate's own BeginInvoke is used, which
                                                    // runs it asynchronously on a thread-pool thread
                                                    // rather than through the form as the first
                                                    // connection message is. With index 1 the text names
                                                    // the first retry.
                                                    panel.deleUpdateConnMsg.BeginInvoke("正在进行第" + index + "次尝试重新建立连接……", null, null);
                                                }
                                            }

                                            // RetryInterval is in seconds. Zero or a negative
                                            // value falls back to 5 seconds. Signalling
                                            // EventRetryWaitFor ends the wait early.
                                            if (Config.RetryInterval > 0)
                                            {

                                                // WaitOne takes milliseconds, so a RetryInterval of
                                                // 3 waits 3000 ms unless the event is signalled
                                                // first.
                                                EventRetryWaitFor.WaitOne(Config.RetryInterval * 1000);

                                            }
                                            else
                                            {
                                                EventRetryWaitFor.WaitOne(5000);
                                            }

                                            panel.CountingTime = DateTime.Now;
                                            // With RetryMaxTimes 2, the third failure raises index
                                            // to 3, which is above 2, so the loop ends, ErrMsg
                                            // takes the last error and the task is paused. The
                                            // loop also ends early when StatusId was changed to
                                            // pausing or deleted outside this method.
                                            index++;

                                            // 最大重试次数 正常退出情况
                                            if (index > Config.RetryMaxTimes || panel.UcTaskInfo.StatusId == HelperConfig.PausingStatusId || panel.UcTaskInfo.StatusId == HelperConfig.TaskDeletedStatusId)
                                            {
                                                // 超过最大重试次数,也就是失败了				
                                                if (index > Config.RetryMaxTimes)
                                                {
                                                    // Only running out of attempts records the error and
                                                    // pauses the task; a pause or delete request leaves
                                                    // StatusId as it was set.
                                                    panel.ErrMsg = errMsg;
                                                    panel.UcTaskInfo.StatusId = HelperConfig.PausedStatusId;
                                                }

                                                break;
                                            }

                                        }

                                    }
                                    else
                                    {
                                        // This branch runs for RetryMaxTimes below -1. The check
                                        // further down keeps looping only for exactly -1, so -1
                                        // means retry until paused or deleted, and any other
                                        // negative value gives a single attempt.
                                        while (true)
                                        {
                                            // 上传文件信息
                                            if (ds.uploadFile(ref panel, panel.UcTaskInfo.LocalFile, panel.UcTaskInfo.RemoteFile, ref errMsg))
                                            {
                                                // This overload is called without the two trailing
                                                // empty-string arguments that the bounded retry loop
                                                // passes.
                                                panel.UcTaskInfo.StatusId = HelperConfig.FinishedStatusId;
                                                break;
                                            }

                                            panel.CountingSpeed = false;
                                            panel.Connected = false;

                                            if (panel.deleUpdateConnMsg != null)
                                            {
                                                panel.deleUpdateConnMsg.BeginInvoke("重新建立连接中……", null, null);
                                            }
                                            if (Config.RetryInterval > 0)
                                            {
                                                EventRetryWaitFor.WaitOne(Config.RetryInterval * 1000);
                                            }
                                            else
                                            {
                                                EventRetryWaitFor.WaitOne(5000);
                                            }

                                            panel.CountingTime = DateTime.Now;

                                            // Any value other than exactly -1 ends the loop after
                                            // one failed attempt; with -1 only a pausing or
                                            // deleted status, checked here and just below, stops
                                            // the retries.
                                            if (Config.RetryMaxTimes != -1 || panel.UcTaskInfo.StatusId == HelperConfig.PausingStatusId)
                                            {
                                                break;
                                            }

                                            if (panel.UcTaskInfo.StatusId == HelperConfig.TaskDeletedStatusId)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    #endregion
                                }
                                else
                                {
                                    #region 需要记录历史上传字节数

                                    // 重试策略
                                    if (Config.RetryMaxTimes > -1)
                                    {
                                        // Each attempt first reloads the saved part state for this
                                        // file's unique id, so a retry goes on from the last part
                                        // that was recorded instead of starting over.
                                        while (index <= Config.RetryMaxTimes)
                                        {
                                            // 无缓存 则 Initiate新建一个Upload 
                                            if (!GetMaxOssUploadPartNumber(panel.UcTaskInfo.TaskFileUniqueId, ref ds.UploadedPartNumber, ref ds.UploadedPartXml, ref ds.PreUploadID))
                                            {
                                                // When no saved state is found, the part counter and
                                                // the part list are cleared so the upload starts
                                                // from its first part; PreUploadID is not reset here
                                                // and keeps whatever the lookup left in it.
                                                ds.UploadedPartNumber = 0;
                                                ds.UploadedPartXml = string.Empty;
                                            }

                                            // 上传文件信息
                                            if (ds.uploadLargeFileByThread(ref panel, ref errMsg))
                                            {
                                                // This path does not set the finished status itself.
                                                // The completion checks after the transfer decide
                                                // the status from StatusId or from UDCount reaching
                                                // UDTotal.
                                                if (panel.UcTaskInfo.StatusId == HelperConfig.PausingStatusId)
                                                {
                                                    panel.CountingSpeed = false;
                                                    panel.Connected = false;
                                                }

                                                // A successful return ends the retries; the task is
                                                // marked finished later only if StatusId or the byte
                                                // count shows it.
                                                break;
                                            }

                                            panel.CountingSpeed = false;
                                            panel.Connected = false;

                                            if (index != 0)
                                            {
                                                if (panel.deleUpdateConnMsg != null)
                                                {
                                                    panel.deleUpdateConnMsg.BeginInvoke("正在进行第" + index + "次尝试重新建立连接……", null, null);
                                                }
                                            }

                                            if (Config.RetryInterval > 0)
                                            {
                                                EventRetryWaitFor.WaitOne(Config.RetryInterval * 1000);
                                            }
                                            else
                                            {
                                                EventRetryWaitFor.WaitOne(5000);
                                            }
                                            panel.CountingTime = DateTime.Now;
                                            index++;
                                            if (index > Config.RetryMaxTimes || panel.UcTaskInfo.StatusId == HelperConfig.PausingStatusId || panel.UcTaskInfo.StatusId == HelperConfig.TaskDeletedStatusId)
                                            {
                                                // 超过最大重试次数,也就是失败了				
                                                if (index > Config.RetryMaxTimes)
                                                {
                                                    // Unlike the whole-file loop, this loop does not set
                                                    // the paused status when attempts run out; the
                                                    // checks after the transfer pause the task when
                                                    // UDCount is still short of UDTotal and it is not
                                                    // deleted.
                                                    panel.ErrMsg = errMsg;

                                                }

                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The same rules as the whole-file loop for negative
                                        // RetryMaxTimes apply: exactly -1 retries until a pause or
                                        // delete request, any other negative value gives one
                                        // attempt.
                                        while (true)
                                        {
                                            // 无缓存 则 Initiate新建一个Upload 
                                            if (!GetMaxOssUploadPartNumber(panel.UcTaskInfo.TaskFileUniqueId, ref ds.UploadedPartNumber, ref ds.UploadedPartXml, ref ds.PreUploadID))
                                            {
                                                // As in the bounded loop, the part counter and list
                                                // are cleared when no saved state exists, while
                                                // PreUploadID is left untouched.
                                                ds.UploadedPartNumber = 0;
                                                ds.UploadedPartXml = string.Empty;
                                            }

                                            // 上传文件信息
                                            if (ds.uploadLargeFileByThread(ref panel, ref errMsg))
                                            {
                                                if (panel.UcTaskInfo.StatusId == HelperConfig.PausingStatusId)
                                                {
                                                    panel.CountingSpeed = false;
                                                    panel.Connected = false;
                                                }

                                                break;
                                            }

                                            panel.CountingSpeed = false;
                                            panel.Connected = false;

                                            if (panel.deleUpdateConnMsg != null)
                                            {
                                                panel.deleUpdateConnMsg.BeginInvoke("重新建立连接中……", null, null);
                                            }

                                            if (Config.RetryInterval > 0)
                                            {
                                                EventRetryWaitFor.WaitOne(Config.RetryInterval * 1000);
                                            }
                                            else
                                            {
                                                EventRetryWaitFor.WaitOne(5000);
                                            }
                                            panel.CountingTime = DateTime.Now;

                                            // These three checks together match the single
                                            // combined exit test of the whole-file loop for
                                            // negative settings.
                                            if (Config.RetryMaxTimes != -1)
                                            {
                                                break;
                                            }

                                            if (panel.UcTaskInfo.StatusId == HelperConfig.PausingStatusId)
                                            {
                                                break;
                                            }

                                            if (panel.UcTaskInfo.StatusId == HelperConfig.TaskDeletedStatusId)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    #endregion
                                }
                            }
                            catch (Exception ex1)
                            {
                                // Cloud upload exceptions do not leave this block. The task falls
                                // through to the status checks below with a note in ErrMsg.
                                InfoLog.write("云上传时发生异常: " + ex1.Message + "_" + errMsg);
                                // The note is appended to any earlier ErrMsg text instead of
                                // replacing it, and the exception details go only to the log.
                                panel.ErrMsg += "云上传时发生异常,详查日志！";
                            }
                            #endregion
                        }
                        else
                        {
                            // 使用ftp
                            if (Config.UseFtpOrSftp)
                            {
                                // This branch does not set StatusId itself; the checks after the
                                // transfer decide the outcome from the status and byte counters
                                // that the upload leaves behind.
                                FtpHelper helper = new FtpHelper();
                                helper.UpdateTaskInfo = new UpdateTaskInfo(UpdateTaskInfo);
                                if (!(helper.Upload(panel, ref errMsg)))
                                {
                                    // 发生错误
                                    panel.ErrMsg = errMsg;
                                }
                            }
                            else
                            {
                                // 开启线程
                                try
                                {
                                    // The event is reset before Upload starts, so a signal left
                                    // from an earlier run cannot release the wait.
                                    // SftpUploadSuccess starts false, so only the upload thread
                                    // can report success.
                                    panel.SftpUpload = true;
                                    panel.EventSftpUploadFinished.Reset();
                                    panel.SftpUploadSuccess = false;

                                    // The upload runs on its own thread, tracked in
                                    // ThreadSftpUpload, while this worker blocks on the event that
                                    // ends it.
                                    panel.Upload();

                                    // 永不超时
                                    panel.EventSftpUploadFinished.WaitOne();

                                    // A false flag leaves the status for the later checks, which
                                    // finish the task on a full byte count and otherwise pause it
                                    // unless it was deleted.
                                    if (panel.SftpUploadSuccess)
                                    {
                                        panel.UcTaskInfo.StatusId = HelperConfig.FinishedStatusId;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    InfoLog.write("sftp上传异常: " + ex.Message, true);
                                    panel.ErrMsg = "局域上传异常,详查日志！";
                                }
                                finally
                                {
                                    // 释放线程
                                    if (panel.ThreadSftpUpload != null)
                                    {
                                        // The SFTP thread is aborted and cleared whatever the
                                        // outcome, so the next run of this panel starts a fresh
                                        // thread.
                                        panel.ThreadSftpUpload.Abort();
                                        // Clearing the field matters because the check above runs
                                        // on every SFTP run of this panel and only acts when the
                                        // field is set.
                                        panel.ThreadSftpUpload = null;
                                    }
                                }
                            }
                        }
                        #endregion
                    }

                    // Receives the body of the completion report, so that a failed report can be
                    // queued with exactly the same content. Both completion branches below remove
                    // finished panels from the form's task list through Invoke.
                    string strMessage = string.Empty;
                    // 已完成
                    if (panel.UcTaskInfo.StatusId == HelperConfig.FinishedStatusId)
                    {
                        // A non-zero return means the server did not accept the completion report.
                        // The report is then queued in StatusInfos and EventDealingWithStatus is
                        // signalled so it can be sent later, and InfoCommited records whether it
                        // also reached the local database.
                        int statusRet = WebUtil.UpdateTaskStatusEx(panel.UcTaskInfo, ref strMessage, ref errMsg, "post");
                        // A zero result counts as accepted, and nothing is queued for later
                        // delivery in that case.
                        if (statusRet != 0)
                        {
                            TaskStatusInfo info = new TaskStatusInfo();
                            info.Content = strMessage;
                            info.Method = "POST";
                            info.CookieInfo = panel.UcTaskInfo.CookieInfo;

                            // 补充http请求
                            if (!(panel.UcTaskInfo.ConfirmStatusInfo.ToLower().StartsWith("https://")))
                            {
                                info.StatusUrl = panel.UcTaskInfo.ConfirmStatusInfo.StartsWith("http://") ? panel.UcTaskInfo.ConfirmStatusInfo : "http://" + panel.UcTaskInfo.ConfirmStatusInfo;
                            }
                            else
                            {
                                info.StatusUrl = panel.UcTaskInfo.ConfirmStatusInfo;
                            }

                            // 更新
                            info.InfoCommited = false;
                            // errMsg is an out parameter here, so the message logged after queuing
                            // comes from this database call, not from the failed report.
                            if (!(UpdateTaskStatus(info, this.DbPath, out errMsg, false)))
                            {
                                InfoLog.write("更新状态信息到数据库异常");
                            }
                            else
                            {
                                info.InfoCommited = true;
                            }


                            // The report is queued whether or not it reached the database;
                            // InfoCommited carries which of the two happened.
                            StatusInfos.Add(info);
                            // Signalling the event makes the pending report visible to whatever
                            // waits on EventDealingWithStatus.
                            EventDealingWithStatus.Set();
                            InfoLog.write("更新进度失败: " + errMsg);
                        }
                        else
                        {
                            // SecTransfered is set only when the server accepted the report, which
                            // marks that the file was never actually sent.
                            if (bUseSecTransfer)
                            {
                                // Set only when the report succeeded; a queued report leaves the
                                // flag unset even for an instant upload.
                                panel.UcTaskInfo.SecTransfered = true;
                            }
                        }


                        // 删掉传输完成的面板对象
                        this.Invoke(DeleRemoveFinishedTaskPanel, this.flowLayoutPanel1);
                    }
                    // 可能已经启用断点续传 而且之前传完了
                    else if (panel.UcTaskInfo.UDCount == panel.UcTaskInfo.UDTotal)
                    {
                        // 也改成已完成状态
                        panel.UcTaskInfo.StatusId = HelperConfig.FinishedStatusId;


                        // Reached when the status is not finished but the transferred byte count
                        // equals the total, as after a part upload, which never sets the finished
                        // status itself. For example 1048576 of 1048576 bytes counts as done; the
                        // report then follows the same rules as in the branch above.
                        if (WebUtil.UpdateTaskStatusEx(panel.UcTaskInfo, ref strMessage, ref errMsg, "post") != 0)
                        {
                            TaskStatusInfo info = new TaskStatusInfo();
                            info.Content = strMessage;
                            info.Method = "POST";
                            info.CookieInfo = panel.UcTaskInfo.CookieInfo;

                            // 补充http请求
                            if (!(panel.UcTaskInfo.ConfirmStatusInfo.ToLower().StartsWith("https://")))
                            {
                                info.StatusUrl = panel.UcTaskInfo.ConfirmStatusInfo.StartsWith("http://") ? panel.UcTaskInfo.ConfirmStatusInfo : "http://" + panel.UcTaskInfo.ConfirmStatusInfo;
                            }
                            else
                            {
                                info.StatusUrl = panel.UcTaskInfo.ConfirmStatusInfo;
                            }

                            // 更新                        
                            if (!(UpdateTaskStatus(info, this.DbPath, out errMsg, false)))
                            {
                                InfoLog.write("更新状态信息到数据库异常");
                                // In this branch InfoCommited is set only after the database call,
                                // while the branch above sets false beforehand.
                                info.InfoCommited = false;
                            }
                            else
                            {
                                // As above, the report is queued in both cases, with this flag
                                // telling whether the database holds it.
                                info.InfoCommited = true;
                            }

 
                            
                            StatusInfos.Add(info);
                            EventDealingWithStatus.Set();

                            // As above, errMsg was replaced by the database call just before this
                            // line.
                            InfoLog.write("更新进度失败: " + errMsg);
                        }
                        else
                        {
                            if (bUseSecTransfer)
                            {
                                panel.UcTaskInfo.SecTransfered = true;
                            }
                        }

                        // 删掉传输完成的面板对象
                        this.Invoke(DeleRemoveFinishedTaskPanel, this.flowLayoutPanel1);
                    }
                    else if (panel.UcTaskInfo.StatusId != HelperConfig.TaskDeletedStatusId)
                    {
                        // 没有完成，并且不是被删除
                        panel.UcTaskInfo.StatusId = HelperConfig.PausedStatusId;
                    }
                }
                #endregion 执行真正的工作

            }
            catch (Exception ep)
            {
                // Any exception from this method's own steps ends up here, including bad task
                // strings, an invalid storage host and a missing access key; cloud upload errors
                // and SFTP errors are caught earlier.
                InfoLog.write("上传任务文件发生异常： " + ep.Message);

                // An exception never downgrades a task that has already finished.
                if (panel != null && panel.UcTaskInfo.StatusId != HelperConfig.FinishedStatusId)
                {
                    // Unfinished tasks become paused so they can be started again; a finished
                    // status set before the exception is kept.
                    panel.UcTaskInfo.StatusId = HelperConfig.PausedStatusId;
                }
            }
            finally
            {
                // With a null panel nothing is reset or saved, since there is no task record to
                // write.
                if (panel != null)
                {
                    // Queueing is always cleared so the task can be scheduled again.
                    panel.UcTaskInfo.Queueing = false;
                    // 看看是否需要更新数据库里面的状态
                    lock (lockDbOperation)
                    {
                        // The database write is serialised with lockDbOperation because worker
                        // threads share the same database file.
                        if (panel.UcTaskInfo != null)
                        {
                            // The whole task record is saved, so changes made during this run,
                            // such as status, access key, reduced RemoteFile, file id and
                            // SecTransfered, are stored; errMsg from this call is not checked.
                            UpdateTaskInfo(this.DbPath, panel.UcTaskInfo, ref errMsg);
                        }
                    }
                }
            }
            // The return value is not used. The method returns object only so that it fits the
            // thread-pool work item signature.
            return null;
        }

        #endregion
        #endregion
    }
}
