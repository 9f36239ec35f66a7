/*
 * Downloads one task's file over HTTP with resume: bytes already on disk are kept and the rest is
 * requested with a Range header. downloadEx reads the source URL from LocalFile and the target
 * from RemoteFile, adds progress to UDCount and marks the task finished when the count reaches
 * UDTotal.
 */
using System;
using System.IO;
using System.Net;
using ElneTor.Entities;
using ElneTor.FileDownload.MultiThread;
using ElneTor.Utils;
using ElneTor.Views;

namespace ElneTor.FileDownload
{
    /// <summary>
    /// 大文件(5M以上)的断点续传下载: 本地已有的部分保留,其余以Range请求
    /// </summary>
    public class DownloadUtil
    {
        /// <summary>
        /// 下载面板任务的LocalFile到RemoteFile; 完成或被暂停返回0,出错返回-1
        /// </summary>
        public int downloadEx(UcTaskPanel panel, ref string errMsg)
        {
            TaskInfo info = panel.UcTaskInfo;
            DownloadProgressListener progress = new DownloadProgressListener();
            // Each size reported through the listener's doSendMsg callback is added straight onto
            // the task's shared UDCount.
            progress.doSendMsg = msg => info.UDCount += (ulong)msg.size;

            HttpWebResponse response = null;
            Stream stream = null;
            FileStream fileStream = null;
            try
            {
                long offset = File.Exists(info.RemoteFile) ? new FileInfo(info.RemoteFile).Length : 0;
                // A file already at least UDTotal long counts as done without any request; a
                // UDTotal of 0 skips this shortcut.
                if (info.UDTotal != 0 && (ulong)offset >= info.UDTotal)
                {
                    info.UDCount = (ulong)offset;
                    info.StatusId = HelperConfig.FinishedStatusId;
                    return 0;
                }
                // Everything before the last backslash is the folder; a RemoteFile without a
                // backslash makes Substring throw, which lands in the general catch and returns
                // -1.
                string dir = info.RemoteFile.Substring(0, info.RemoteFile.LastIndexOf("\\"));
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                HttpWebRequest request = WebRequest.Create(info.LocalFile) as HttpWebRequest;
                request.Proxy = null;
                if (offset > 0)
                {
                    // Example: with 4194304 bytes on disk, the request asks for byte 4194304 to
                    // the end.
                    request.AddRange(offset);
                }
                response = (HttpWebResponse)request.GetResponse();
                // 服务器不支持Range时返回整个文件,从头写
                if (response.StatusCode != HttpStatusCode.PartialContent)
                {
                    // Offset 0 then opens the file with FileMode.Create below, which drops the old
                    // partial bytes.
                    offset = 0;
                }
                if (panel.deleUpdateConnMsg != null)
                {
                    // BeginInvoke runs the UI callback asynchronously, so the download does not
                    // wait for it.
                    panel.deleUpdateConnMsg.BeginInvoke("已建立连接……", null, null);
                }

                fileStream = new FileStream(info.RemoteFile, offset > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write);
                // Starting the count at offset keeps UDCount equal to the file length as bytes are
                // appended.
                info.UDCount = (ulong)offset;
                stream = response.GetResponseStream();
                byte[] buffer = new byte[32 * 1024];
                int nRead = 0;
                // The status is checked before each read, so any StatusId other than executing
                // stops the copy after the current 32 KB block, and the method still returns 0.
                while (info.StatusId == HelperConfig.ExecutingStatusId && (nRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fileStream.Write(buffer, 0, nRead);
                    progress.OnDownloadSize(nRead);
                }

                // Example: UDTotal 10485760 with 4194304 bytes on disk finishes once 6291456 more
                // bytes arrive; a stream that ends early leaves the status unchanged.
                if (info.UDCount == info.UDTotal)
                {
                    info.StatusId = HelperConfig.FinishedStatusId;
                }
                return 0;
            }
            catch (WebException webEx)
            {
                errMsg = "网络异常,请稍后重试";
                InfoLog.write("downloadEx发生异常: " + webEx.Message, true);
                return -1;
            }
            catch (Exception ex)
            {
                errMsg = "文件读写异常,请稍后重试";
                InfoLog.write("downloadEx发生异常: " + ex.Message, true);
                return -1;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
        }
    }
}
