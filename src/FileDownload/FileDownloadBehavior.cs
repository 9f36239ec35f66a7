/*
 * Declares the download operations a concrete strategy must supply; FileDownload calls the
 * three-argument, two-argument and panel overloads.
 */
using ElneTor.Views;

namespace ElneTor.FileDownload
{
    /// <summary>
    /// 下载方式(如HTTP)的抽象
    /// </summary>
    public abstract class FileDownloadBehavior
    {
        /// <summary>
        /// FileDownload does not call this six-argument overload.
        /// </summary>
        public abstract int DownloadFile(string host, string port, string baseUrl, string fileUrl, string storagePath, string md5);

        /// <summary>
        /// 带md5断点续传的下载,0为成功
        /// </summary>
        public abstract int DownloadFile(string fileUrl, string storagePath, string md5);

        public abstract bool DownloadFile(string remotePath, string localPath);

        /// <summary>
        /// 下载任务面板的文件,0为成功或被暂停
        /// </summary>
        public abstract int PerformDownload(ref UcTaskPanel panel, ref string errMsg);
    }
}
