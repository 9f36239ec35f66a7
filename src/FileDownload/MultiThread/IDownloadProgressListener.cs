namespace ElneTor.FileDownload.MultiThread
{
    /// <summary>
    /// 下载进度通知: 每次写入文件的字节数
    /// </summary>
    public interface IDownloadProgressListener
    {
        void OnDownloadSize(long size);
    }
}
