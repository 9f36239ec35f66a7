namespace ElneTor.Entities
{
    /// <summary>
    /// A plain holder filled in code rather than from JSON. The port is a string, so it must be
    /// parsed before use. UseHttps starts as false, and AutoUpdate defaults to false as well.
    /// </summary>
    public class UpdateConfig
    {
        /// <summary>
        /// 是否进行自动升级
        /// </summary>
        public bool AutoUpdate;
        /// <summary>
        /// 服务器信息
        /// </summary>
        public string UpdateServer;
        /// <summary>
        /// 服务器端口
        /// </summary>
        public string UpdatePort;
        /// <summary>
        /// 更新文件路径
        /// </summary>
        public string UpdatePath;
        /// <summary>
        /// 登录信息的GUID值
        /// </summary> 
        public string UpdateGuid;
        /// <summary>
        /// 升级资源属性的用户名
        /// </summary>
        public string UpdateAreaGuid;
        /// <summary>
        /// 是否使用https
        /// </summary>
        public bool UseHttps = false;
        /// <summary>
        /// URL路径后面需要补上的内容
        /// </summary>
        public string UrlAppend;
        /// <summary>
        /// 版本编码
        /// </summary>
        public string VersionCode;
    }
}
