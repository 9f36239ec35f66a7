using System.Runtime.Serialization;

using ElneTor.Views;

namespace ElneTor.Entities
{
    /// <summary>
    /// Every member is a string, even page, height, width and fileLength, so the JSON may carry
    /// them as strings and callers must parse any numbers themselves.
    /// </summary>
    [DataContract]
    public class Bag
    {
        /// <summary>
        /// 学平台课件包ID
        /// </summary>
        [DataMember]
        public string res_id_char { get; set; }
        /// <summary>
        /// 资源包缩略图
        /// </summary>
        [DataMember]
        public string thumb_id { get; set; }
        /// <summary>
        /// 课件包的云文件ID
        /// </summary>
        [DataMember]
        public string file_id { get; set; }
        /// <summary>
        /// 学平台课件包名称
        /// </summary>
        [DataMember]
        public string title { get; set; }
        /// <summary>
        /// 资源格式
        /// </summary>
        [DataMember]
        public string res_format { get; set; }
        /// <summary>
        /// 学平台课件包类型ID
        /// </summary>
        [DataMember]
        public string type_id { get; set; }
        /// <summary>
        /// 学平台课件包类型名，如：教案、课件等
        /// </summary>
        [DataMember]
        public string type_name { get; set; }
        /// <summary>
        /// 包使用页数
        /// </summary>
        [DataMember]
        public string page { get; set; }
        /// <summary>
        /// 预览状态：1成功
        /// </summary>
        [DataMember]
        public string preview_status { get; set; }
        /// <summary>
        /// URL地址，需urlencoder编码
        /// </summary>
        [DataMember]
        public string for_urlencoder_url { get; set; }
        /// <summary>
        /// URL地址，需ios编码
        /// </summary>
        [DataMember]
        public string for_iso_url { get; set; }
        /// <summary>
        /// 资源包编码
        /// </summary>
        [DataMember]
        public string url_code { get; set; }
        /// <summary>
        /// 纸张高度
        /// </summary>
        [DataMember]
        public string height { get; set; }
        /// <summary>
        /// 纸张宽度
        /// </summary>
        [DataMember]
        public string width { get; set; }
        /// <summary>
        /// 纸张类型
        /// </summary>
        [DataMember]
        public string paper_type { get; set; }
        /// <summary>
        /// 额外的绝对下载路径,仅当其不为空时进行获取并下载
        /// 这里主要包括三类包
        /// 1、在专有云的资源包,其包对应的json中含有这个在专有云中的资源包的下载地址；
        /// 2、在专有云中的sorton包；
        /// 3、在专有云中的模版
        /// </summary>
        [DataMember]
        public string down_path { get; set; }
        /// <summary>
        /// 额外的绝对下载路径,请求该路径可获取包文件,其与包ID对应
        /// 1、在专有云的资源包,其包对应的json中含有这个在专有云中的资源包的下载地址；
        /// 2、在专有云中的sorton包；
        /// 3、在专有云中的模版
        /// </summary>
        [DataMember]
        public string save_path { get; set;}
        /// <summary>
        /// 文件长度
        /// </summary>
        [DataMember]
        public string fileLength { get; set; }
        /// <summary>
        /// 处理标记
        /// </summary>
        [DataMember]
        public string dealMark { get; set; }
    }
}
