/*
 * Turns an incoming task link into a stored, dispatched transfer task. It strips the link's scheme
 * prefix and one trailing slash, Base64-decodes the rest into UTF-8 JSON and deserializes that
 * into a TaskStringEx. For downloads it looks up an earlier matching task in the database, and the
 * delegate's answer decides whether to go on. For uploads it fetches the cloud or LAN storage info
 * and checks it. The finished TaskInfo is written to the database under lockDbOperation. Uploads
 * then go to the file-selection delegates on the UI thread, while downloads show the window and
 * are queued on the thread-pool group.
 */
using System;
using System.Text;
using System.Web;
using System.Windows.Forms;
using ElneTor.Entities;
using ElneTor.Utils;
using static ElneTor.Utils.DeleUtils;
using Amib.Threading;
using System.Data.SQLite;
using System.Linq;

namespace ElneTor
{
    public partial class HelperForm : Form
    {
        #region 函数
        /// <summary>
        /// 处理最新的任务:包括下载也包括上传
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public object WorkerThreadSnapProc(object obj)
        {
            // Every exception, including those thrown on purpose right after logging, ends in the
            // catch below, so the method returns null on every path and the caller never sees a
            // failure.
            try
            {
                // A null or non-string argument leaves beDealStr null, so StartsWith throws and
                // the catch logs it.
                string beDealStr = obj as string;
                if (beDealStr.StartsWith("dsud://"))
                {
                    beDealStr = beDealStr.Substring("dsud://".Length);
                }
                // Only a single trailing slash is removed; a second one stays and makes the Base64
                // decode throw.
                if (beDealStr.EndsWith("/"))
                {
                    beDealStr = beDealStr.Substring(0, beDealStr.Length - 1);
                }
                // The trimmed payload, not the original link, is what later serves as the
                // duplicate-lookup key and the stored TaskString.
                byte[] dealByte = Convert.FromBase64String(beDealStr);
                string taskJson = Encoding.GetEncoding("UTF-8").GetString(dealByte);

                //字符串序列化      	
                object deserializedObj = null;
                string errorMessage = string.Empty;
                TaskStringEx taskStringEx = null;
                // SerializeUtils.Deserialize signals failure with any nonzero return; the JSON is
                // trimmed first so surrounding whitespace does not break parsing.
                if (SerializeUtils.Deserialize(taskJson.Trim(), typeof(TaskStringEx), ref deserializedObj, ref errorMessage) != 0)
                {
                    InfoLog.write(string.Format("{0}:序列化ResourceList信息出错: {1}",
                        ErrorCodeInfo.ErrorDealTaskExceptionOccurs, errorMessage), true);
                    throw new Exception("序列化ResourceList信息出错: " + errorMessage);
                }
                taskStringEx = (TaskStringEx)deserializedObj;

                // Only downloads (UploadOrDownload false) are checked for an earlier identical
                // task.
                if (!taskStringEx.UploadOrDownload)
                {
                    //检查是否是重复的任务

                    string selectStr = string.Empty;
                    // Without an object id, the match is on the whole encoded task string; with
                    // one, it is on the unique id. Both queries skip rows whose l_UploadOrDownload
                    // is 1, and single quotes are doubled to stay inside the SQL literal.
                    if (string.IsNullOrEmpty(taskStringEx.ObjIdInt))
                    {
                        selectStr = "select * from t_TaskInfo left join T_TaskExecuteInfo on T_TaskInfo.[l_TaskId] = T_TaskExecuteInfo.[l_TaskId] where T_TaskInfo.l_TaskString='" + beDealStr.Replace("'", "''") + "' and l_UploadOrDownload != 1";
                    }
                    else
                    {
                        selectStr = "select * from t_TaskInfo left join T_TaskExecuteInfo on T_TaskInfo.[l_TaskId] = T_TaskExecuteInfo.[l_TaskId] where T_TaskInfo.l_TaskUniqueId='" + taskStringEx.ObjIdInt.Replace("'", "''") + "' and l_UploadOrDownload != 1";
                    }
                    TaskInfo dealInfo = null;
                    // If the lookup itself fails, the error is only logged and processing
                    // continues as though no earlier task existed.
                    if (!QueryRepeatedTask(DbPath, selectStr, ref dealInfo, ref errorMessage))
                    {
                        InfoLog.write(errorMessage, true);
                    }
                    else
                    {
                        if (dealInfo != null)
                        {
                            // A false result ends processing before anything is written to the
                            // database, so a declined re-download leaves no new record.
                            bool result = DeleContinueDownloadWhenExist(dealInfo);
                            if (!result)
                            {
                                InfoLog.write("用户选择不进行重新下载", true);
                                return null;
                            }
                            InfoLog.write("用户选择进行重新下载", true);
                        }
                    }
                }

                //先组织任务信息
                TaskInfo task = new TaskInfo();
                // Storing the trimmed payload keeps TaskString equal to the value the string-based
                // duplicate query compares against.
                task.TaskString = beDealStr;

                //确定文件信息
                task.ConfirmTaskFileInfo = taskStringEx.ConfirmUploadInfo;
                task.ConfirmStatusInfo = taskStringEx.Upload;
                //cookie信息
                if (taskStringEx.Cookie != null)
                {
                    // Only the person name is URL-encoded, so a name containing spaces or
                    // semicolons cannot break the name=value; cookie layout.
                    task.CookieInfo = string.Format("person_id={0}; identity_id={1}; token={2}; person_name={3};",
                        taskStringEx.Cookie.PersonId, taskStringEx.Cookie.IdentityId, taskStringEx.Cookie.Token, HttpUtility.UrlEncode(taskStringEx.Cookie.PersonName));
                }
                //文件名
                task.TaskFileName = taskStringEx.FileName;
                //本地文件
                task.LocalFile = taskStringEx.LocalFile;
                //远程文件
                task.RemoteFile = taskStringEx.RemoteFile;
                //云局域类型
                task.OssCloudOrFtp = taskStringEx.OssCloudOrSftp;
                //是否是上传
                task.UploadOrDownload = taskStringEx.UploadOrDownload;
                //文件sftp信息地址
                task.SftpInfoUrl = taskStringEx.Sftpinfourl;
                //如果是上传则有文件信息路径OssInfoUrl
                if (task.UploadOrDownload)
                {
                    //如果是上传
                    task.OssInfoUrl = taskStringEx.OssInfoUrl;
                }
                else
                {
                    //如果是下载则下载文件路径依然存在Url中
                    task.OssInfoUrl = taskStringEx.Url;
                }
                //服务器
                task.OssServer = taskStringEx.OssServer;
                //对象的唯一标识
                task.TaskUniqueId = taskStringEx.ObjIdInt;
                // The whole deserialized object is kept beside the individually copied fields.
                task.ObjectInfo = taskStringEx;
                task.UploadType = taskStringEx.UploadType;
                task.Type = taskStringEx.Type;
                task.BasePath = taskStringEx.BasePath;
                task.FinishTransferAtOnce = taskStringEx.SecTranser;
                // An upload needs a non-empty filter after formatting, but a download may have
                // none.
                task.FileFilter = FormatFileFilter(taskStringEx.Filters);
                if (task.UploadOrDownload && string.IsNullOrEmpty(task.FileFilter))
                {
                    InfoLog.write(string.Format("{0}:文件过滤器为空",
                        ErrorCodeInfo.ErrorFilterIsNull), true);
                    throw new Exception("文件过滤器为空");
                }

                //先获取文件文件信息
                string infoAddr = string.Empty;
                string encodedUploadInfo = string.Empty;

                // Upload storage info comes from two sources. When OssCloudOrFtp is true,
                // GetOssInfo is called with OssInfoUrl. When it is false, a GET is sent to
                // SftpInfoUrl.
                if (task.UploadOrDownload)
                {
                    if (task.OssCloudOrFtp)
                    {
                        if (string.IsNullOrEmpty(task.OssInfoUrl))
                        {
                            InfoLog.write(string.Format("{0}:云存储信息获取url为空",
                                ErrorCodeInfo.ErrorOssInfoUrlIsNull), true);
                            throw new Exception("云存储信息获取url为空");
                        }
                        infoAddr = task.OssInfoUrl;
                        if (!infoAddr.StartsWith("https://") && !infoAddr.StartsWith("http://"))
                        {
                            infoAddr = "http://" + infoAddr;
                        }
                        if (WebUtil.GetOssInfo(infoAddr, string.Empty, ref encodedUploadInfo, ref errorMessage) != 0)
                        {
                            InfoLog.write(string.Format("{0}:获取云存储信息失败:{1}",
                                ErrorCodeInfo.ErrorGetOssInfoFailed, errorMessage), true);
                            throw new Exception("获取云存储信息失败: " + errorMessage);

                        }
                        // The server name is checked only after the info request, so a missing
                        // OssServer still costs one request before the task is rejected.
                        if (string.IsNullOrEmpty(task.OssServer))
                        {
                            InfoLog.write(string.Format("{0}:云存储服务器信息为空",
                                ErrorCodeInfo.ErrorOssInfoIsNull), true);
                            throw new Exception("云存储服务器信息为空");
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(task.SftpInfoUrl))
                        {
                            InfoLog.write(string.Format("{0}:局域存储信息获取url为空",
                                ErrorCodeInfo.ErrorSftpInfoUrlIsNull), true);
                            throw new Exception("局域存储信息获取url为空");
                        }
                        infoAddr = task.SftpInfoUrl;
                        if (!infoAddr.StartsWith("https://") && !infoAddr.StartsWith("http://"))
                        {
                            infoAddr = "http://" + infoAddr;
                        }
                        // The same scheme rule as in the cloud branch is applied before this GET.
                        if (WebUtil.WebMessageEx(infoAddr, string.Empty, ref encodedUploadInfo, ref errorMessage, "GET", "", 10000, "utf-8", "") != 0)
                        {
                            InfoLog.write(string.Format("{0}:获取局域存储信息失败{1}",
                                ErrorCodeInfo.ErrorGetSftpInfoUrlFailed, errorMessage), true);
                            throw new Exception("获取局域存储信息失败: " + errorMessage);
                        }
                        // The LAN response is decrypted only to check that it names an upload IP;
                        // the response as received is what gets stored.
                        string decrypt = AESEncode.Decrypt(encodedUploadInfo, "YOUR-16-CHAR-KEY");
                        UploadInfo uploadInfo = null;
                        // The obj parameter is reused as the output slot for this second
                        // deserialization.
                        if (SerializeUtils.Deserialize(decrypt, typeof(UploadInfo), ref obj, ref errorMessage) != 0)
                        {
                            InfoLog.write(string.Format("{0}:序列化信息出错{1}",
                                ErrorCodeInfo.ErrorSerializeSftpInfoFailed, errorMessage), true);
                            throw new Exception("序列化信息出错: " + errorMessage);
                        }
                        uploadInfo = obj as UploadInfo;
                        // If the result is not an UploadInfo, uploadInfo is null, this access
                        // throws, and the catch logs it.
                        if (string.IsNullOrEmpty(uploadInfo.Upload_ip))
                        {
                            InfoLog.write(string.Format("{0}:局域信息ip为空",
                                ErrorCodeInfo.ErrorDecodedSftpInfoIsNull), true);
                            throw new Exception("局域信息ip为空");
                        }
                    }
                    // In both storage branches, UserInfoCrypted holds the raw response text
                    // exactly as fetched.
                    task.UserInfoCrypted = encodedUploadInfo;
                }
                else
                {
                    //如果下载的第一个任务已经被其他程序发起了
                    this.FirstTimeAddForm = false;
                }
                // The callback parameters are the decoded, trimmed JSON, not the Base64 payload.
                task.CallBackParams = taskJson.Trim();

                //加入等待下载的列表中
                lock (lockDbOperation)
                {
                    // Holding lockDbOperation keeps this write from overlapping other database
                    // work guarded by the same lock, and the task is saved before any UI or queue
                    // dispatch.
                    if (!UpdateTaskObject(DbPath, task, ref errorMessage))
                    {
                        InfoLog.write(string.Format("{0}:同步任务信息到数据异常{1}",
                            ErrorCodeInfo.ErrorSyncTaskInfoFailed, errorMessage), true);
                        throw new Exception("同步任务信息到数据异常: " + errorMessage);
                    }
                }

                if (task.UploadOrDownload)
                {
                    InfoLog.write(string.Format("启动文件选择对话框在: {0:D}",
                        DateTime.Now), true);
                    //选择上传文件
                    if (!SelectingUploadFile)
                    {
                        // Invoke runs the delegate on the form's UI thread and blocks until it
                        // returns. While SelectingUploadFile is true, deleShowSelectUploadFile is
                        // invoked instead, if it is set.
                        this.Invoke(selectUploadFile, task);
                    }
                    else if (deleShowSelectUploadFile != null)
                    {
                        this.Invoke(deleShowSelectUploadFile);
                    }

                }
                else
                {
                    //显示
                    if (deleShowWindowWhenIsDownload != null)
                    {
                        // The download window is shown only when its delegate is assigned;
                        // otherwise this step is skipped silently.
                        this.Invoke(deleShowWindowWhenIsDownload);
                    }
                    //签入线程池
                    if (_groupItemsDealNewTask != null && _cbDealNewTask != null)
                    {
                        // Downloads are queued only when both the group and the callback exist;
                        // otherwise the task stays only in the database.
                        _groupItemsDealNewTask.QueueWorkItem(_cbDealNewTask, task);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error code and message are logged first, and then the bare message is logged
                // again.
                InfoLog.write(string.Format("{0}:处理任务信息异常{1}",
                    ErrorCodeInfo.ErrorDealTaskInfoFailed, ex.Message), true);
                InfoLog.write(ex.Message, true);
            }
            return null;
        }
        #endregion

    }
}
