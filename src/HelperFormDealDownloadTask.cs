/*
 * Runs the form's background transfer work. The task worker takes a task panel, marks its task as
 * executing and repairs its save path. It then either downloads one file with retries, or hands
 * each unfinished resource bag to the bag worker through _groupItemsDealDownloadBagTask and waits
 * for that group. Bag workers report progress by adding to the shared UcTaskInfo.UDCount, which
 * the task worker compares with UDTotal to choose between finished and paused. The new-task worker
 * computes the remote path, syncs the task to the database under lockDbOperation and hands it to
 * the UI thread; the tray icon and clear-history handlers complete the file.
 */
using ElneTor.Entities;
using ElneTor.FileDownload;
using ElneTor.Utils;
using ElneTor.Views;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ElneTor
{
    public partial class HelperForm : Form
    {
        /// <summary>
        /// 开启一个子线程用来进行数据的下载，这是线程的执行方法。
        /// </summary>
        public object WorkerThreadDealDownloadTask(object obj)
        {
            // These are declared outside the try so the finally block can still reach the panel
            // and persist its task after an exception. retryTimes counts failed attempts of the
            // single-file loop.
            string errInfo = string.Empty;
            UcTaskPanel panel = null;
            int retryTimes = 0;
            try
            {
                // Work items pass their argument as object. A non-panel argument throws into the
                // catch, and with panel still null the finally skips the database write.
                panel = obj as UcTaskPanel;
                if (panel == null)
                    throw new Exception("面板对象为空");
                // A task that has not started is promoted to executing. Any other status (paused,
                // deleted, finished) skips the whole body and goes straight to the finally, which
                // only clears Queueing and saves.
                if (panel.UcTaskInfo.StatusId == HelperConfig.NotStartStatusId)
                {
                    panel.UcTaskInfo.StatusId = HelperConfig.ExecutingStatusId;
                }
                if (panel.UcTaskInfo.StatusId == HelperConfig.ExecutingStatusId)
                {
                    // The form's BeginInvoke posts the status text to the UI thread without
                    // blocking this worker.
                    if (panel.deleUpdateConnMsg != null)
                        this.BeginInvoke(panel.deleUpdateConnMsg, new object[] { "正在建立连接……" });
                    try
                    {
                        // Enabling the refresh timer may throw. The failure is only logged, so the
                        // download still goes ahead.
                        panel.timerShowUpdate.Enabled = true;
                    }
                    catch (Exception ex)
                    {
                        InfoLog.write("panel 的timer为空: " + ex.Message, true);
                    }

                    //处理升级包这类任务目录是客户端的问题
                    string localDirectory = panel.UcTaskInfo.RemoteFile;
                    // For download tasks RemoteFile holds the local save path, so its directory
                    // part is taken: "D:\Old\a.zip" gives "D:\Old". A path with no backslash makes
                    // LastIndexOf return -1, Substring throws, and the task ends in the catch.
                    localDirectory = localDirectory.Substring(0, localDirectory.LastIndexOf("\\"));
                    // The saved directory has vanished, so progress is reset to zero and the file
                    // is moved under the configured save path.
                    if (!Directory.Exists(localDirectory))  //目录不存在
                    {
                        if (panel.UcTaskInfo.UDCount > 0)
                        {
                            panel.UcTaskInfo.UDCount = 0;
                            this.UpdateTaskInfo(panel.UcTaskInfo);
                        }
                        // Both strings get a trailing backslash so Replace swaps whole directory
                        // names: with "D:\Old\" and "E:\Save\", "D:\Old\a.zip" becomes
                        // "E:\Save\a.zip". Config.DownloadFileSavePath itself is modified in
                        // place.
                        if (!localDirectory.EndsWith("\\"))
                            localDirectory += "\\";
                        if (!Config.DownloadFileSavePath.EndsWith("\\"))
                            Config.DownloadFileSavePath += "\\";
                        panel.UcTaskInfo.RemoteFile = panel.UcTaskInfo.RemoteFile.Replace(localDirectory, Config.DownloadFileSavePath);
                        // The new path is written to the database at once, before any download is
                        // attempted.
                        this.UpdateTaskFileInfo(this.DbPath, panel.UcTaskInfo, ref errInfo, true);
                    }
                    else  //目录存在
                    {
                        //下载完成后文件被删除时，重新下载
                        if (panel.UcTaskInfo.UDCount != 0 && !File.Exists(panel.UcTaskInfo.RemoteFile))
                        {
                            panel.UcTaskInfo.UDCount = 0;
                            this.UpdateTaskInfo(panel.UcTaskInfo);
                        }
                    }

                    // FileDownload delegates to a pluggable behaviour. HTTP is chosen here, and
                    // the behaviour's UpdateTaskInfo callback is pointed at this form's method so
                    // it can call back into the form.
                    FileDownload.FileDownload download = new FileDownload.FileDownload();
                    //设置HTTP下载方式
                    download.SetDownloadBehavior(new FileDownload.HttpDownload());
                    (download.GetDownloadBehavior() as HttpDownload).UpdateTaskInfo = new DeleUtils.UpdateTaskInfo(this.UpdateTaskInfo);

                    // An empty TaskUniqueId marks a single-file task downloaded directly; any
                    // other value means a batch of resource bags.
                    if (string.IsNullOrEmpty(panel.UcTaskInfo.TaskUniqueId)) //个人信息任务
                    {
                        // A RetryMaxTimes of zero or more bounds the retries. In the else branch,
                        // -1 retries without limit and any other negative value allows one
                        // attempt.
                        if (Config.RetryMaxTimes > -1)
                        {
                            while (true)
                            {
                                // PerformDownload returns 0 on success. The panel is passed by
                                // ref, so the behaviour may replace it.
                                if (0 == download.PerformDownload(ref panel, ref errInfo))
                                    break;
                                // On failure the panel stops counting speed and shows as
                                // disconnected. The worker then waits RetryInterval seconds (5 s
                                // if unset) on EventRetryWaitFor, and the wait ends early if
                                // another thread sets that event.
                                panel.CountingSpeed = false;
                                panel.Connected = false;
                                //等待，为了让用户看到下载暂停了
                                if (Config.RetryInterval > 0)
                                    EventRetryWaitFor.WaitOne(Config.RetryInterval * 1000);
                                else
                                    EventRetryWaitFor.WaitOne(5 * 1000);

                                // No message is shown after the first failure, while retryTimes is
                                // still 0. From the second failure on, the message shows the count
                                // before it is incremented, so after two failures it reads attempt
                                // 1.
                                if (retryTimes != 0)
                                {
                                    if (panel.deleUpdateConnMsg != null)
                                    {
                                        panel.ErrMsg = string.Empty;
                                        // A delegate's own BeginInvoke runs the handler on a
                                        // thread-pool thread, unlike the form's BeginInvoke used
                                        // earlier.
                                        panel.deleUpdateConnMsg.BeginInvoke("正在进行第" + retryTimes + "次尝试重新建立连接……", null, null);
                                    }
                                }
                                // CountingTime is reset so speed measurement restarts from the
                                // next attempt.
                                panel.CountingTime = DateTime.Now;
                                // This is a post-increment bound. With RetryMaxTimes = 3, failures
                                // at retryTimes 0, 1 and 2 continue, and the fourth failure sees 3
                                // >= 3 and stops, so 4 attempts in all; 0 gives a single attempt.
                                // ErrMsg then shows the last error.
                                if (retryTimes++ >= Config.RetryMaxTimes)
                                {
                                    panel.ErrMsg = errInfo;
                                    break;
                                }
                                // Even with retries left, a paused, pausing or deleted task stops
                                // retrying. The status is checked after the wait, so a change made
                                // during the wait is seen.
                                if (panel.UcTaskInfo.StatusId == HelperConfig.PausedStatusId ||
                                    panel.UcTaskInfo.StatusId == HelperConfig.PausingStatusId ||
                                    panel.UcTaskInfo.StatusId == HelperConfig.TaskDeletedStatusId)
                                    break;
                            }
                        }
                        else
                        {
                            // Reached only when RetryMaxTimes is negative.
                            while (true)
                            {
                                if (0 == download.PerformDownload(ref panel, ref errInfo))
                                    break;
                                panel.CountingSpeed = false;
                                panel.Connected = false;
                                //等待，为了让用户看到下载暂停了
                                if (Config.RetryInterval > 0)
                                    EventRetryWaitFor.WaitOne(Config.RetryInterval * 1000);
                                else
                                    EventRetryWaitFor.WaitOne(5 * 1000);

                                if (panel.deleUpdateConnMsg != null)
                                {
                                    panel.ErrMsg = string.Empty;
                                    panel.deleUpdateConnMsg.BeginInvoke("重新建立连接中……", null, null);
                                }
                                panel.CountingTime = DateTime.Now;
                                // Only -1 loops on. Any other negative value reaches the break
                                // below after one failed attempt and one wait.
                                if (Config.RetryMaxTimes == -1)
                                {
                                    if (panel.UcTaskInfo.StatusId == HelperConfig.PausedStatusId ||
                                        panel.UcTaskInfo.StatusId == HelperConfig.PausingStatusId ||
                                        panel.UcTaskInfo.StatusId == HelperConfig.TaskDeletedStatusId)
                                        break;
                                    else
                                        continue;
                                }
                                break;
                            }
                        }
                    }
                    else//题版任务
                    {
                        //查询本地信息，确定需要下载的资源包信息
                        List<Bag> savedBags = new List<Bag>();
                        // Without a resource-info URL nothing is downloaded. The task then goes to
                        // the final status checks and becomes paused unless its counts already
                        // match.
                        if (string.IsNullOrEmpty(panel.UcTaskInfo.OssInfoUrl))
                        {
                            InfoLog.write("资源包信息获取接口异常", true);
                        }
                        else if (SelectResourceBagInfos(DbPath, panel.UcTaskInfo.TaskFileUniqueId.ToString(), ref savedBags, ref errInfo) != 0)
                        {
                            // The bag list is read from the local database by TaskFileUniqueId; a
                            // nonzero return is treated as failure and only logged.
                            InfoLog.write("读取数据库中资源包信息异常： " + panel.UcTaskInfo.TaskUniqueId + "_" + errInfo, true);
                        }
                        else
                        {
                            List<Bag> localFailedBags = new List<Bag>();
                            foreach (var bagInfo in savedBags)
                            {
                                // A dealMark of "1" records the bag as downloaded, and such bags
                                // are queued again only when their file is missing. Any other
                                // mark, null included, queues the bag.
                                if (bagInfo.dealMark == "1")  //说明已经确定此资源包下载成功
                                {
                                    if (!File.Exists(bagInfo.save_path))
                                    {
                                        //客户端已经将资源包标记为下载成功状态，但是这个资源包文件却被删除或者丢失
                                        //此时重新下载
                                        localFailedBags.Add(bagInfo);
                                    }
                                }
                                else  //说明没有下载或者下载失败
                                {
                                    localFailedBags.Add(bagInfo);
                                }
                            }
                            if (localFailedBags.Count == 0)  //说明本地任务已经全部完成
                            {
                                // Nothing is left to fetch locally, so DownloadBagResource gets
                                // the panel. A nonzero result puts its error on the panel.
                                if (DownloadBagResource(panel, ref errInfo) != 0)
                                    panel.ErrMsg = errInfo;
                            }
                            else  //下载资源包
                            {
                                // UDCount restarts from the bags already done: 10 saved and 3
                                // failed gives 7. Each bag worker then adds 1 on success.
                                panel.UcTaskInfo.UDCount = Convert.ToUInt64(savedBags.Count - localFailedBags.Count);
                                foreach (var bag in localFailedBags)
                                {
                                    BagDealInfo bagDealInfo = new BagDealInfo();
                                    bagDealInfo.TaskPanel = panel;
                                    bagDealInfo.BagInfo = bag;
                                    // A work item takes one state object, so the panel and the bag
                                    // are bundled in a BagDealInfo.
                                    this._groupItemsDealDownloadBagTask.QueueWorkItem(this._cbDealDownloadBagTask, bagDealInfo);
                                }
                                // WaitForIdle blocks this task's thread until the group has no
                                // queued or running items, so the completion check below sees each
                                // bag's result.
                                this._groupItemsDealDownloadBagTask.WaitForIdle();
                            }
                        }
                    }

                    //下面是下载结束，判断下载任务是否已经需要停止
                    if (panel.UcTaskInfo.StatusId == HelperConfig.FinishedStatusId)
                    {
                        // Invoke runs synchronously, so the removal on the UI thread completes
                        // before this worker continues.
                        this.Invoke(DeleRemoveFinishedTaskPanel, flowLayoutPanel2);
                    }
                    else if (panel.UcTaskInfo.UDCount == panel.UcTaskInfo.UDTotal && panel.UcTaskInfo.UDTotal != 0)
                    {
                        //完成下载的数量和总数相同时，将此任务转化为完成状态，并移除此任务
                        panel.UcTaskInfo.StatusId = HelperConfig.FinishedStatusId;
                        // Counts match and the total is nonzero, for example 10 of 10 bags. A zero
                        // total is excluded because download tasks are created with UDTotal = 0
                        // and must not be marked finished by that alone.
                        this.Invoke(DeleRemoveFinishedTaskPanel, flowLayoutPanel2);
                    }
                    else if (panel.UcTaskInfo.StatusId != HelperConfig.TaskDeletedStatusId)
                    {
                        //当前为执行中状态，而且正常退出了，修改为paused
                        panel.UcTaskInfo.StatusId = HelperConfig.PausedStatusId;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, the null-panel one included, is logged here, and the finally
                // still runs.
                InfoLog.write("下载任务文件发生异常： " + ex.Message, true);
            }
            finally
            {
                if (panel != null)
                {
                    // Queueing is cleared so the task can be queued again.
                    panel.UcTaskInfo.Queueing = false;
                    try
                    {
                        // The final state is saved under lockDbOperation, the same lock the
                        // new-task worker and the upload-record clear take, so their database work
                        // does not overlap.
                        Monitor.Enter(lockDbOperation);
                        this.UpdateTaskInfo(DbPath, panel.UcTaskInfo, ref errInfo);
                    }
                    finally
                    {
                        Monitor.Exit(lockDbOperation);
                    }
                }
            }
            // The return value carries no result; the work-item signature needs an object.
            return null;
        }

        /// <summary>
        /// 处理超链下载任务的每一包资源下载
        /// </summary>
        public object WorkerThreadDealDownloadBagTask(object obj)
        {
            string errInfo = string.Empty;
            bool downloadBagSuccess = false;
            // retryTimes counts failed attempts for this one bag.
            int retryTimes = 0;
            try
            {
                // A null or wrong-typed argument is only logged, and nothing is downloaded.
                BagDealInfo bagDealInfo = obj as BagDealInfo;
                if (bagDealInfo == null)
                {
                    InfoLog.write("下载资源包出错: bag为空", true);
                }
                else
                {
                    UcTaskPanel panel = bagDealInfo.TaskPanel;
                    Bag bagInfo = bagDealInfo.BagInfo;
                    // A paper_type of "1" selects the formatted-paper route, which first asks the
                    // server for a download address. Any other value, empty included, downloads
                    // the bag directly with HttpDownload.
                    if (string.IsNullOrEmpty(bagInfo.paper_type) || bagInfo.paper_type != "1") //方案一: !=1 格式为doc或者swf的数据
                    {
                        FileDownload.HttpDownload download = new HttpDownload();
                        if (Config.RetryMaxTimes > -1)
                        {
                            while (true)
                            {
                                // This overload takes the bag by ref next to the panel. On success
                                // UDCount grows by one and the panel's bag delegate is called
                                // synchronously on this worker thread with "def" and false.
                                if (0 == download.PerformDownload(ref panel, ref bagInfo, ref errInfo))
                                {
                                    panel.UcTaskInfo.UDCount += 1;
                                    downloadBagSuccess = true;
                                    panel.deleUpdateBagTotalInfo.Invoke(bagInfo, "def", false);
                                    break;
                                }
                                else
                                {
                                    //下面等待一下，为了让用户看到下载暂停，这么做的目的是不让下载失败，等待下次尝试下载
                                    if (Config.RetryInterval > 0)
                                        EventRetryWaitFor.WaitOne(Config.RetryInterval * 1000);
                                    else
                                        EventRetryWaitFor.WaitOne(5 * 1000);

                                    // This is the same post-increment bound as the single-file
                                    // loop: with RetryMaxTimes = 2, failures at 0 and 1 continue
                                    // and the third failure stops, so three attempts.
                                    if (retryTimes++ >= Config.RetryMaxTimes)
                                    {
                                        //达到重试次数时显示报错信息
                                        if (!string.IsNullOrEmpty(errInfo))
                                            panel.ErrMsg = errInfo;
                                        break;
                                    }
                                    // Unlike the single-file loop, a Paused status does not stop
                                    // bag retries; only pausing or deleted do.
                                    if (panel.UcTaskInfo.StatusId == HelperConfig.PausingStatusId ||
                                        panel.UcTaskInfo.StatusId == HelperConfig.TaskDeletedStatusId)
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Reached only when RetryMaxTimes is negative.
                            while (true)
                            {
                                if (0 == download.PerformDownload(ref panel, ref bagInfo, ref errInfo))
                                {
                                    panel.UcTaskInfo.UDCount += 1;
                                    downloadBagSuccess = true;
                                    panel.deleUpdateBagTotalInfo.Invoke(bagInfo, "def", false);
                                    break;
                                }
                                else
                                {
                                    //下面等待一下，为了让用户看到下载暂停，这么做的目的是不让下载失败，等待下次尝试下载
                                    if (Config.RetryInterval > 0)
                                        EventRetryWaitFor.WaitOne(Config.RetryInterval * 1000);
                                    else
                                        EventRetryWaitFor.WaitOne(5 * 1000);

                                    // -1 retries until the task is pausing or deleted. Other
                                    // negative values stop after one failed attempt.
                                    if (Config.RetryMaxTimes == -1)
                                    {
                                        if (panel.UcTaskInfo.StatusId == HelperConfig.PausingStatusId ||
                                            panel.UcTaskInfo.StatusId == HelperConfig.TaskDeletedStatusId)
                                            break;
                                        else
                                            continue;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    else  //方案二：支持格式化格式的文件下载
                    {
                        //1. 先创建一个获取文件下载地址的url及获取地址
                        string formatFileGetUrl = string.Empty;

                        //1.1 获取文件下载的地址url
                        if (!panel.UcTaskInfo.ConfirmTaskFileInfo.ToLower().StartsWith("https://"))
                            formatFileGetUrl = panel.UcTaskInfo.ConfirmTaskFileInfo.StartsWith("http://") ?
                                panel.UcTaskInfo.ConfirmTaskFileInfo : "http://" + panel.UcTaskInfo.ConfirmTaskFileInfo;
                        else
                            formatFileGetUrl = panel.UcTaskInfo.ConfirmTaskFileInfo;
                        if (!formatFileGetUrl.EndsWith("="))
                            formatFileGetUrl += "=";
                        formatFileGetUrl += bagInfo.res_id_char;

                        // A fresh upper-case GUID is added as cname on each address request.
                        formatFileGetUrl += ("&cname=" + Guid.NewGuid().ToString().ToUpper());
                        //1.2 获取文件下载的请求url
                        string formatResponseMsg = string.Empty;

                        //循环开始......
                        bool downloadUrlReady = true;
                        // This outer loop repeats the address request for as long as the server
                        // answers "waiting".
                        while (true)
                        {
                            // retryTimes is reset to 1 before each address request, so the
                            // download loop below counts from 1. With RetryMaxTimes = 2, the first
                            // failure sees 1 >= 2 false and the second sees 2 >= 2 true, so two
                            // attempts, one fewer than the direct route.
                            retryTimes = 1;
                            // This is a GET with the task's cookie, a 300000 ms (5 min) timeout
                            // and utf-8. On failure downloadUrlReady keeps its last value, so the
                            // loop exits unless the previous answer was "waiting".
                            if (WebUtil.WebMessageEx(formatFileGetUrl, panel.UcTaskInfo.CookieInfo, ref formatResponseMsg, ref errInfo, "GET", "", 300000, "utf-8", "") != 0)
                            {
                                panel.ErrMsg = errInfo;
                                InfoLog.write("获取格式化试卷信息出错: " + formatFileGetUrl + "_" + errInfo, true);
                            }
                            else
                            {
                                object formatFileObj = null;
                                // The JSON is turned into a FormatPaperInfo. A parse failure only
                                // sets the panel message, and a null result does nothing; both
                                // leave the loop as described at the end of it.
                                if (SerializeUtils.Deserialize(formatResponseMsg, typeof(FormatPaperInfo), ref formatFileObj, ref errInfo) != 0)
                                {
                                    panel.ErrMsg = "服务器返回格式化试卷信息异常！";
                                }
                                else if ((formatFileObj as FormatPaperInfo) != null)
                                {
                                    string remoteFileUrl = string.Empty;
                                    // For a local server (OssCloudOrFtp false), LocalFile is the
                                    // base URL and gets a trailing slash. For the cloud, the
                                    // server's address is used on its own.
                                    if (!panel.UcTaskInfo.OssCloudOrFtp)
                                    {
                                        remoteFileUrl = panel.UcTaskInfo.LocalFile; //当oss服务器为局域服务器时
                                        if (!remoteFileUrl.EndsWith("/"))
                                            remoteFileUrl += "/";
                                    }
                                    string urlEncoderStr = (formatFileObj as FormatPaperInfo).forUrlencoderUrl;
                                    // A "waiting" answer, in any case, marks the address as not
                                    // ready and sleeps 2 s on EventWaitFor, waking early if the
                                    // event is set. The loop then asks again.
                                    if (string.Compare(urlEncoderStr, "waiting", true) == 0)
                                    {
                                        downloadUrlReady = false;
                                        EventWaitFor.WaitOne(2 * 1000);
                                        panel.ErrMsg = "等待服务器返回格式化试卷下载地址";
                                    }
                                    else
                                    {
                                        downloadUrlReady = true;
                                        panel.ErrMsg = string.Empty;
                                        // The address arrives Base64-encoded UTF-8. Invalid Base64
                                        // throws, and the bag ends in the catch below, which logs it.
                                        if (!string.IsNullOrEmpty(urlEncoderStr))
                                            urlEncoderStr = Encoding.UTF8.GetString(Convert.FromBase64String(urlEncoderStr));
                                        // A leading slash is dropped so the join with a base
                                        // ending in "/" yields one separator: "/a/b.doc" becomes
                                        // ".../a/b.doc". A null address throws here and ends in
                                        // the catch.
                                        remoteFileUrl += urlEncoderStr.StartsWith("/") ? urlEncoderStr.Substring(1) : urlEncoderStr;

                                        FileDownload.FileDownload download = new FileDownload.FileDownload();
                                        download.SetDownloadBehavior(new FileDownload.HttpDownload());

                                        if (Config.RetryMaxTimes > -1)
                                        {
                                            while (true)
                                            {
                                                // This overload takes the URL, the bag's save path
                                                // and two empty strings, and returns 0 on success.
                                                // Progress reaches the panel only through UDCount
                                                // and the bag delegate.
                                                if (0 == download.PerformDownload(remoteFileUrl, bagInfo.save_path, string.Empty, ""))
                                                {
                                                    panel.UcTaskInfo.UDCount += 1;
                                                    downloadBagSuccess = true;
                                                    panel.deleUpdateBagTotalInfo.Invoke(bagInfo, "def", false);
                                                    break;
                                                }
                                                else
                                                {
                                                    //下面等待一下，为了让用户看到下载暂停，这么做的目的是不让下载失败，等待下次尝试下载
                                                    if (Config.RetryInterval > 0)
                                                        EventRetryWaitFor.WaitOne(Config.RetryInterval * 1000);
                                                    else
                                                        EventRetryWaitFor.WaitOne(5 * 1000);

                                                    // Counting starts from 1 here, as set before the
                                                    // address request.
                                                    if (retryTimes++ >= Config.RetryMaxTimes)
                                                    {
                                                        break;
                                                    }
                                                    if (panel.UcTaskInfo.StatusId == HelperConfig.PausingStatusId ||
                                                        panel.UcTaskInfo.StatusId == HelperConfig.TaskDeletedStatusId)
                                                        break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            while (true)
                                            {
                                                if (0 == download.PerformDownload(remoteFileUrl, bagInfo.save_path, string.Empty, ""))
                                                {
                                                    panel.UcTaskInfo.UDCount += 1;
                                                    downloadBagSuccess = true;
                                                    panel.deleUpdateBagTotalInfo.Invoke(bagInfo, "def", false);
                                                    break;
                                                }
                                                else
                                                {
                                                    //下面等待一下，为了让用户看到下载暂停，这么做的目的是不让下载失败，等待下次尝试下载
                                                    if (Config.RetryInterval > 0)
                                                        EventRetryWaitFor.WaitOne(Config.RetryInterval * 1000);
                                                    else
                                                        EventRetryWaitFor.WaitOne(5 * 1000);

                                                    // -1 retries until the task is pausing or deleted;
                                                    // any other negative value stops after one failure.
                                                    if (Config.RetryMaxTimes == -1)
                                                    {
                                                        if (panel.UcTaskInfo.StatusId == HelperConfig.PausingStatusId ||
                                                            panel.UcTaskInfo.StatusId == HelperConfig.TaskDeletedStatusId)
                                                            break;
                                                        else
                                                            continue;
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // The loop is left after any answer except "waiting". On "waiting" it
                            // asks again unless ExitDealingWithStatus has been set.
                            if (!downloadUrlReady && !ExitDealingWithStatus)
                                continue;
                            break;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, Base64 decoding or the download are logged here. The
                // bag is then not counted in UDCount.
                InfoLog.write("下载资源包出错: " + ex.Message, true);
            }
            return null;
        }

        /// <summary>
        /// 工作线程处理新建任务信息
        /// </summary>
        private object WorkerThreadDealNewTask(object state)
        {
            try
            {
                //描述: 处理每一个传输任务的信息逻辑分为以下流程
                //第一步: 读取任务参数信息
                //第二步: 计算任务文件信息和远端地址
                //第三步: 将任务信息持久化到数据库中
                //第四步: 指定任务到不同页面并缓存任务
                TaskInfo task = state as TaskInfo;

                //给task的一些初始值赋值
                if (task == null)
                    throw new Exception("任务实例为空");
                //基本信息
                int taskStatusId = 0;

                // The "未开始上传" entry of Config.TaskStatus gives the starting status for each new
                // task, upload or download. Without it the task is dropped after logging.
                if (Config.TaskStatus.TryGetValue("未开始上传", out taskStatusId))
                {
                    task.StatusId = taskStatusId;
                    task.StatusDiscription = "未开始上传";
                    // An upload task with no id gets a new upper-case GUID. Download tasks keep
                    // whatever id they came with, and an empty id later marks a single-file task.
                    if (string.IsNullOrEmpty(task.TaskUniqueId) && task.UploadOrDownload) //个人信息任务
                        task.TaskUniqueId = Guid.NewGuid().ToString().ToUpper();
                }
                else
                {
                    InfoLog.write("获取状态码异常, 未找到未开始上传对应的状态码", true);
                    return null;
                }
                string taskfileName = string.Empty;
                string extension = string.Empty;
                long fileSize = 0;
                string errMsg = string.Empty;
                object uploadInfoObj = null;
                FileInfo localFileInfo = null;
                // An upload needs its local file to exist. The file's name, extension and byte
                // length fill TaskFileName and UDTotal, and a GetFileSize result of -1 aborts.
                if (task.UploadOrDownload)
                {
                    if (!File.Exists(task.LocalFile))
                        throw new Exception("任务文件不存在");
                    long fileSizeFlag = FileUtil.GetFileSize(task.LocalFile, ref errMsg);
                    if (fileSizeFlag == -1)
                    {
                        throw new Exception("获取任务文件信息异常");
                    }
                    localFileInfo = new FileInfo(task.LocalFile);
                    extension = localFileInfo.Extension;
                    taskfileName = localFileInfo.Name;
                    fileSize = localFileInfo.Length;
                    task.UDTotal = Convert.ToUInt64(fileSize);
                    task.TaskFileName = taskfileName;
                }
                else
                {
                    // A download takes its extension from the last dot of TaskFileName: "a.b.zip"
                    // gives ".zip", and a name with no dot gives an empty extension. UDTotal
                    // starts at 0.
                    if (task.TaskFileName.IndexOf(".") != -1)
                        extension = task.TaskFileName.Substring(task.TaskFileName.LastIndexOf("."));
                    else
                        extension = "";
                    task.UDTotal = 0;
                }
                string jsonInfoPost = string.Empty;
                if (task.UploadOrDownload)
                {
                    // For uploads the server is told about the task by a post before anything is
                    // stored locally. A failure logs and drops the task.
                    if (WebUtil.UpdateTaskStatusEx(task, ref jsonInfoPost, ref errMsg, "post") != 0)
                    {
                        InfoLog.write("更新任务进度失败: " + errMsg, true);
                        return null;
                    }
                }
                // The leading dot is stripped and the rest lower-cased: ".ZIP" gives "zip". A name
                // ending in a bare dot, such as "file.", gives "." and throws.
                if (extension.StartsWith("."))
                {
                    if (extension.Length != 1)
                        extension = extension.Substring(1);  //去掉文件后缀名中的符号 .
                    else
                        throw new Exception("扩展名异常");
                }
                extension = extension.ToLower();
                // RemoteFile is computed only when empty, so a task that already has one keeps it.
                if (string.IsNullOrEmpty(task.RemoteFile))
                {
                    if (task.UploadOrDownload)  //上传任务
                    {
                        if (task.OssCloudOrFtp)  //云服务器
                        {
                            if (string.IsNullOrEmpty(task.OssServer))
                            {
                                throw new Exception("云存储服务器信息为空");
                            }
                            // For the cloud target, https is rewritten to http and a missing
                            // scheme gets http. The path is "down/Material/", then the first two
                            // characters of TaskFileId as a folder, then the id and extension: id
                            // "ab12" and "pdf" give ".../down/Material/ab/ab12.pdf". An id shorter
                            // than two characters throws in Substring.
                            if (task.OssServer.StartsWith("http://"))
                                task.RemoteFile = task.OssServer;
                            else if (task.OssServer.StartsWith("https://"))
                                task.RemoteFile = "http://" + task.OssServer.Substring("https://".Length);
                            else
                                task.RemoteFile = "http://" + task.OssServer;
                            task.RemoteFile += (task.OssServer.EndsWith("/") ? "" : "/")
                                                            + "down/Material/" + task.TaskFileId.Substring(0, 2) + "/" + task.TaskFileId + "." + extension;
                        }
                        else  //局域服务器
                        {
                            //解密用户信息
                            // The local server details come from the encrypted user info,
                            // decrypted and then parsed as JSON.
                            string decryptedUserInfo = AESEncode.Decrypt(task.UserInfoCrypted, "YOUR-16-CHAR-KEY");
                            UploadInfo uploadInfo = null;
                            if (SerializeUtils.Deserialize(decryptedUserInfo, typeof(UploadInfo), ref uploadInfoObj, ref errMsg) != 0)
                            {
                                throw new Exception("序列化信息出错: " + errMsg);
                            }
                            else
                            {
                                uploadInfo = uploadInfoObj as UploadInfo;
                                // If the parsed object is not an UploadInfo, the cast yields null
                                // and reading Upload_ip throws into the catch.
                                if (string.IsNullOrEmpty(uploadInfo.Upload_ip))
                                {
                                    throw new Exception("局域信息ip为空");
                                }
                                task.RemoteFile = "ftp://" + uploadInfo.Upload_ip;
                                if (!string.IsNullOrEmpty(uploadInfo.Upload_port))
                                    task.RemoteFile += ":" + uploadInfo.Upload_port;
                                task.RemoteFile += ("/Material/" + task.TaskFileId.Substring(0, 2) + "/" + task.TaskFileId + "." + extension);
                            }
                        }
                    }
                    else
                    {
                        // A download is saved in the configured folder, with a backslash ensured,
                        // under its task file name.
                        string saveDir = Config.DownloadFileSavePath;
                        saveDir = saveDir.EndsWith("\\") ? saveDir : saveDir + "\\";
                        string downFullFilePath = saveDir + task.TaskFileName;
                        string dirFullPath = Path.GetFullPath(saveDir);
                        // Both paths are resolved with GetFullPath, and the file must stay inside
                        // the folder, compared without case. A name such as "..\x" that climbs out
                        // of it throws.
                        if (!Path.GetFullPath(downFullFilePath).StartsWith(dirFullPath, StringComparison.OrdinalIgnoreCase))
                            throw new Exception("任务文件名异常: " + task.TaskFileName);
                        // Both branches set the same path. Only the second one can create an empty
                        // file now.
                        if (!string.IsNullOrWhiteSpace(task.TaskUniqueId)) //批量下载任务
                        {
                            task.RemoteFile = downFullFilePath;
                        }
                        else  //非批量任务
                        {
                            task.RemoteFile = downFullFilePath;
                            // This branch is reached for a null, empty or whitespace id. A
                            // whitespace-only id fails this test and creates no file.
                            if (string.IsNullOrEmpty(task.TaskUniqueId)) //只会在一个方面产生远端文件
                            {
                                FileInfo fileTemp = null;
                                FileStream streamTemp = null;
                                try
                                {
                                    // FileInfo.Create makes an empty file, or truncates an
                                    // existing one. Any failure is swallowed, and the finally
                                    // closes the stream so the file is not left open.
                                    fileTemp = new FileInfo(task.RemoteFile);
                                    streamTemp = fileTemp.Create();
                                }
                                catch (Exception)
                                {
                                }
                                finally
                                {
                                    if (streamTemp != null)
                                        streamTemp.Close();
                                }
                            }
                        }
                    }
                }

                //最后，根据状态将其转移到相应的面板中去
                bool getlock = false;
                try
                {
                    // The ref flag makes the finally release the lock only if it was really taken.
                    Monitor.Enter(lockDbOperation, ref getlock);
                    InfoLog.write("序列化任务信息到数据库开始", true);
                    // The task is passed by ref, so SyncTaskInfo may return it changed. A failure
                    // throws, and the task then never reaches a panel or TaskInfos.
                    if (!this.SyncTaskInfo(string.Format("Data Source={0}", DbPath), ref task, ref errMsg))
                    {
                        throw new Exception("序列化任务信息到数据库异常: " + errMsg);
                    }
                    InfoLog.write("序列化任务信息到数据库成功", true);
                }
                finally
                {
                    if (getlock)
                        Monitor.Exit(lockDbOperation);
                }
                //指定任务到不同页面
                this.Invoke(this.AssignTaskToPanel, new object[] { task, splitContainer1.Panel1 });

                //缓存任务
                TaskInfos.Add(task);
                //右下角弹窗
                if (DeleTooltipShowNewTask != null)
                {
                    // Only after a successful sync is the task placed in a panel on the UI thread,
                    // cached in TaskInfos and announced. The tooltip delegate receives just the
                    // upload/download flag.
                    this.Invoke(DeleTooltipShowNewTask, new object[] { task.UploadOrDownload });
                }
            }
            catch (Exception ex)
            {
                // Any failure above, such as a missing file, a bad extension or a failed sync, is
                // only logged; the task is not retried.
                InfoLog.write("处理新建任务信息异常: " + ex.Message, true);
            }
            return null;
        }

        /// <summary>
        /// The right button opens the context menu at the cursor; the left button restores the
        /// window from the tray.
        /// </summary>
        private void notifyIcon1_Click_1(object sender, EventArgs e)
        {
            MouseEventArgs et = e as MouseEventArgs;
            if (et.Button == MouseButtons.Right)
            {
                //显示右键菜单
                Point p = System.Windows.Forms.Control.MousePosition;
                // The menu is shown 5 px up and to the left of the cursor.
                p.X -= 5;
                p.Y -= 5;
                contextMenuStrip1.Show(p);
            }
            if (et.Button == MouseButtons.Left)
            {
                this.Show();
                this.WindowState = FormWindowState.Normal;
                this.notifyIcon1.Visible = false;
                //解决多显示器的时候进入程序出现左上角的情况
                this.SetBounds(Screen.GetBounds(this).Width / 2 - this.Width / 2, Screen.GetBounds(this).Height / 2 - this.Height / 2, this.Width, this.Height, BoundsSpecified.Location);
                this.Activate();
                // The window is recorded as shown before UpdatePanelShow refreshes the panels.
                WindowsStateShowing = true;
                UpdatePanelShow();
            }
        }

        private void toolStripLabel1_Click(object sender, EventArgs e)
        {
            // Tab 2 holds completed uploads and tab 3 completed downloads. Any other tab leaves
            // warnInfo empty and takes the upload path, which asks with an empty message and
            // clears flowLayoutPanel3.
            bool isDownloadRecordTab = false;
            try
            {
                string warnInfo = string.Empty;
                switch (tabControl1.SelectedIndex)
                {
                    case 2:
                        warnInfo = string.Format("您确认要将已完成的{0}任务记录清空吗？", "上传");
                        break;
                    case 3:
                        warnInfo = string.Format("您确认要将已完成的{0}任务记录清空吗？", "下载");
                        isDownloadRecordTab = true;
                        break;
                }
                if (!isDownloadRecordTab)
                {
                    if (DialogResult.Yes == MessageBox.Show(warnInfo, "提示", MessageBoxButtons.YesNo))
                    {
                        bool flagLock = false;
                        try
                        {
                            // Upload records are cleared under lockDbOperation, and the label is
                            // hidden once that is done.
                            System.Threading.Monitor.Enter(lockDbOperation, ref flagLock);
                            ClearFlowPanel(flowLayoutPanel3, true, false, true);
                        }
                        finally
                        {
                            if (flagLock)
                                System.Threading.Monitor.Exit(lockDbOperation);
                        }
                        toolStripLabel1.Visible = false;
                    }
                }
                else
                {
                    // Download records use a dialog that also asks about the files. Its DeleteFile
                    // answer becomes the second ClearFlowPanel flag.
                    Views.DsDeleteTaskForm dlg = new Views.DsDeleteTaskForm();
                    dlg.DeleteTaskTitle = "";
                    dlg.DeleteTaskText = string.Format("您确认要将已完成的{0}任务记录清空吗？", "下载");
                    dlg.ShowDialog();
                    if (dlg.DeleteTask)
                    {
                        if (dlg.DeleteFile)
                        {
                            ClearFlowPanel(flowLayoutPanel4, true, true, true);
                        }
                        else
                        {
                            ClearFlowPanel(flowLayoutPanel4, true, false, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while clearing is only logged.
                InfoLog.write("清除已完成失败:" + ex.Message, true);
            }
        }
    }
}
