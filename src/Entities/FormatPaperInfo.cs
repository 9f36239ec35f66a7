using System.Runtime.Serialization;

namespace ElneTor.Entities
{
    /// <summary>
    /// 临时太阳卡下载纸卡时的实体
    /// </summary>
    [DataContract]
    class FormatPaperInfo
    {
        /// <summary>
        /// 太阳卡url_code
        /// </summary>
        [DataMember]
        public string forUrlencoderUrl { get; set; }
        /// <summary>
        /// 太阳卡下载的iso绝对路径
        /// </summary>
        [DataMember]
        public string forIsoUrl { get; set; }
        /// <summary>
        /// 请求是否成功（true 成功，false失败）
        /// </summary>
        [DataMember]
        public string success { get; set; }
    }
}
