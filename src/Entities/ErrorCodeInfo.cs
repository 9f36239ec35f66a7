namespace ElneTor.Entities
{
    /// <summary>
    /// 错误码
    /// </summary>
    public class ErrorCodeInfo
    {
        /// <summary>
        /// Holds only static error codes, so the public constructor is never needed to read them.
        /// </summary>
        public ErrorCodeInfo()
        { }
        /// <summary>
        /// 错误码前缀
        /// </summary>
        public static string BaseErrorPrefix = "DSUD_";
        /// <summary>
        /// 启动时的错误—启动基线程
        /// </summary>
        public static string ErrorStartBaseThread = BaseErrorPrefix + "001";
        /// <summary>
        /// 启动时的错误—使用默认数据库
        /// </summary>
        public static string ErrorUseDefaultDbFailed = BaseErrorPrefix + "002";
        /// <summary>
        /// 启动时的错误—配置信息读取失败
        /// </summary>
        public static string ErrorReadConfigFailed = BaseErrorPrefix + "003";
        /// <summary>
        /// 启动时的错误—获取硬盘信息错误
        /// </summary>
        public static string ErrorGetHardDiskInfoFailed = BaseErrorPrefix + "004";
        /// <summary>
        /// 启动时的错误—启动线程池
        /// </summary>
        public static string ErrorStartThreadPool = BaseErrorPrefix + "005";
        /// <summary>
        /// 启动时的错误—读取任务失败
        /// </summary>
        public static string ErrorReadTaskFailed = BaseErrorPrefix + "006";
        /// <summary>
        /// 启动时的错误—读取任务的状态失败
        /// </summary>
        public static string ErrorReadTaskStatusFailed = BaseErrorPrefix + "007";
        /// <summary>
        /// 启动时的错误—初始化失败
        /// </summary>
        public static string ErrorBaseInitFailed = BaseErrorPrefix + "008";


        /// <summary>
        /// 退出时的错误—退出
        /// </summary>
        public static string ErrorExitFailed = BaseErrorPrefix + "009";

        /// <summary>
        /// 接收数据的错误—UDP数据接收异常
        /// </summary>
        public static string ErrorUdpReceiveFailed = BaseErrorPrefix + "010";
        /// <summary>
        /// 处理状态的错误
        /// </summary>
        public static string ErrorDealStatusFailed = BaseErrorPrefix + "011";
        /// <summary>
        /// 处理状态的错误—基本异常
        /// </summary>
        public static string ErrorDealStatusBaseExceptionOccurs = BaseErrorPrefix + "012";
        /// <summary>
        /// 处理状态的错误—异常
        /// </summary>
        public static string ErrorDealStatusExceptionOccurs = BaseErrorPrefix + "013";
        /// <summary>
        /// 处理任务的错误—异常
        /// </summary>
        public static string ErrorDealTaskExceptionOccurs = BaseErrorPrefix + "014";
        /// <summary>
        /// 处理任务的错误—filter错误
        /// </summary>
        public static string ErrorFilterIsNull = BaseErrorPrefix + "015";
        /// <summary>
        /// 处理任务的错误—没有获取到OSS的授权信息URL
        /// </summary>
        public static string ErrorOssInfoUrlIsNull = BaseErrorPrefix + "016";
        /// <summary>
        /// 处理任务的错误—获取OSS授权信息失败
        /// </summary>
        public static string ErrorGetOssInfoFailed = BaseErrorPrefix + "017";
        /// <summary>
        /// 处理任务的错误—OSS授权信息没有获取
        /// </summary>
        public static string ErrorOssInfoIsNull = BaseErrorPrefix + "018";
        /// <summary>
        /// 处理任务的错误—SFTP授权信息URL为空
        /// </summary>
        public static string ErrorSftpInfoUrlIsNull = BaseErrorPrefix + "019";
        /// <summary>
        /// 处理任务的错误—获取SFTP授权信息为空
        /// </summary>
        public static string ErrorGetSftpInfoUrlFailed = BaseErrorPrefix + "020";
        /// <summary>
        /// 处理任务的错误—SFTP授权未能反序列化
        /// </summary>
        public static string ErrorSerializeSftpInfoFailed = BaseErrorPrefix + "021";
        /// <summary>
        /// 处理任务的错误—SFTP授权没有获取
        /// </summary>
        public static string ErrorDecodedSftpInfoIsNull = BaseErrorPrefix + "022";
        /// <summary>
        /// 处理任务的错误—任务同步
        /// </summary>
        public static string ErrorSyncTaskInfoFailed = BaseErrorPrefix + "023";
        /// <summary>
        /// 处理任务的错误—任务处理
        /// </summary>
        public static string ErrorDealTaskInfoFailed = BaseErrorPrefix + "024";
    }
}
