namespace ElneTor.Entities
{
    /// <summary>
    /// One transfer task as the helper keeps it in memory and in T_TaskInfo / T_TaskExecuteInfo.
    /// For a download LocalFile is the source URL and RemoteFile the local path; for an upload it
    /// is the other way round.
    /// </summary>
    public class TaskInfo
    {
        public string TaskString { get; set; }
        public string ConfirmTaskFileInfo { get; set; }
        public string ConfirmStatusInfo { get; set; }
        public string CookieInfo { get; set; }
        public string TaskFileName { get; set; }
        public string LocalFile { get; set; }
        public string RemoteFile { get; set; }
        public string SftpInfoUrl { get; set; }
        public string OssInfoUrl { get; set; }
        public string OssServer { get; set; }
        public string TaskUniqueId { get; set; }
        public string UploadType { get; set; }
        public string Type { get; set; }
        public string BasePath { get; set; }
        public string FinishTransferAtOnce { get; set; }
        public string FileFilter { get; set; }
        public string UserInfoCrypted { get; set; }
        public string CallBackParams { get; set; }
        public string StatusDiscription { get; set; }
        /// <summary>服务器上的文件ID</summary>
        public string TaskFileId { get; set; }
        public bool OssCloudOrFtp { get; set; }
        public bool UploadOrDownload { get; set; }
        public bool Queueing { get; set; }
        public bool SecTransfered { get; set; }
        public int StatusId { get; set; }
        /// <summary>数据库中的任务ID(l_TaskId)</summary>
        public int TaskFileUniqueId { get; set; }
        public ulong UDCount { get; set; }
        public ulong UDTotal { get; set; }
        public TaskStringEx ObjectInfo { get; set; }

        /// <summary>浅拷贝,用于由一个上传指令生成多个文件任务</summary>
        public TaskInfo Copy()
        {
            return (TaskInfo)MemberwiseClone();
        }
    }
}
