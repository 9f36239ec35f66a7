/*
 * Forwards downloads to a pluggable FileDownloadBehavior and, for the md5 variant, checks the
 * saved file once more.
 */
using ElneTor.Utils;
using ElneTor.Views;

namespace ElneTor.FileDownload
{
    /// <summary>
    /// 按设置的下载方式下载
    /// </summary>
    public class FileDownload
    {
        /// <summary>
        /// Must be set through SetDownloadBehavior before either PerformDownload is called; while
        /// it is null, every call throws NullReferenceException.
        /// </summary>
        private FileDownloadBehavior downloadBehavior;

        public void SetDownloadBehavior(FileDownloadBehavior behavior)
        {
            downloadBehavior = behavior;
        }

        public FileDownloadBehavior GetDownloadBehavior()
        {
            return downloadBehavior;
        }

        public int PerformDownload(ref UcTaskPanel panel, ref string errMsg)
        {
            return downloadBehavior.PerformDownload(ref panel, ref errMsg);
        }

        /// <summary>
        /// 下载url(后接urlAppend)到path; md5不为空时续传并校验MD5。0为成功
        /// </summary>
        public int PerformDownload(string url, string path, string md5, string urlAppend)
        {
            // A null urlAppend adds nothing, so url "a" with urlAppend null gives "a".
            string fullUrl = url + (urlAppend ?? string.Empty);
            if (string.IsNullOrEmpty(md5))
            {
                // Without md5 the bool overload is used, and its result maps to 0 or -1.
                return downloadBehavior.DownloadFile(fullUrl, path) ? 0 : -1;
            }
            int ret = downloadBehavior.DownloadFile(fullUrl, path, md5);
            // A behavior result of 0 still becomes -3 when the saved file fails the MD5 check;
            // other nonzero results pass through unchanged.
            if (ret == 0 && !new Md5Check().IsValidFile(path, md5))
            {
                InfoLog.write("下载文件MD5校验失败: " + fullUrl, true);
                ret = -3;
            }
            return ret;
        }
    }
}
