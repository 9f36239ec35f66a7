using System.Runtime.Serialization;

namespace ElneTor.Entities
{
    /// <summary>
    /// HTTP返回的升级包的信息
    /// </summary>
    [DataContract]
    public class VersionInfo
    {
        /// <summary>
        /// 版本编码
        /// </summary>
        [DataMember]
        private string version_code;
        /// <summary>
        /// url路径
        /// </summary>
        [DataMember]
        private string url;
        /// <summary>
        /// 更新文件MD5
        /// </summary>
        [DataMember]
        private string md5;
        /// <summary>
        /// 更新包的时间戳
        /// </summary>
        [DataMember]
        private string ts;

        /// <summary>
        /// 版本编码
        /// </summary>
        public string VersionCode
        {
            get { return version_code; }
            set { version_code = value; }
        }

        /// <summary>
        /// 下载URL地址
        /// </summary>
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// 文件MD5编码
        /// </summary>
        public string MD5
        {
            // Holds the expected MD5 of the update file, as given in the reply.
            get { return md5; }
            set { md5 = value; }
        }

        /// <summary>
        /// 文件的时间戳
        /// </summary>
        public string TS
        {
            get { return ts; }
            set { ts = value; }
        }
    }
}
