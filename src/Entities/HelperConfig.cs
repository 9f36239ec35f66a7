/*
 * Holds the helper's settings in memory. ReadHelperConfig fills the instance fields from the
 * T_HelperConfig rows, and ReadTaskStatus fills TaskStatus. The initial values here equal the
 * default rows that the database schema inserts on first start.
 */
using System.Collections.Generic;

namespace ElneTor.Entities
{
    /// <summary>
    /// 上下载帮助器的配置信息,保存在T_HelperConfig中
    /// </summary>
    public class HelperConfig
    {
        /// <summary>
        /// These ids equal the l_StatusId values 1 to 6 inserted into T_TaskStatus, and code
        /// compares TaskInfo.StatusId and l_StatusId against them.
        /// </summary>
        public static int NotStartStatusId = 1;
        public static int ExecutingStatusId = 2;
        public static int PausingStatusId = 3;
        public static int PausedStatusId = 4;
        public static int FinishedStatusId = 5;
        public static int TaskDeletedStatusId = 6;
        /// <summary>大于等于此大小(MB)的文件分片上传</summary>
        public static int BeginUploadPartSizeInM = 10;

        /// <summary>重试间隔(秒),小于等于0时为5秒</summary>
        public int RetryInterval = 5;
        /// <summary>最大重试次数,-1为一直重试直到暂停</summary>
        public int RetryMaxTimes = 3;
        /// <summary>true使用ftp,false使用sftp</summary>
        public bool UseFtpOrSftp = true;
        public string DownloadFileSavePath = string.Empty;
        /// <summary>状态名到状态ID</summary>
        public Dictionary<string, int> TaskStatus = new Dictionary<string, int>();
        public int MaxDownloadConcurrency = 3;
        public int MaxUploadConcurrency = 3;
        public bool NeverConfirm = false;
        public bool ExitOrMinisize = false;
        /// <summary>已运行的助手接收任务的UDP端口(本机)</summary>
        public int UdpPort = 17810;
        /// <summary>
        /// Filled in ReadHelperConfig from the Update-named rows and from UseHttps and UrlAppend.
        /// </summary>
        public UpdateConfig Update = new UpdateConfig();
    }
}
