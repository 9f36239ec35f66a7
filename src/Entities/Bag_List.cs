using System.Collections.Generic;
using System.Runtime.Serialization;


namespace ElneTor.Entities
{
    /// <summary>
    /// 通过资源ID获取资源包列表
    /// </summary>
    [DataContract]
    public class Bag_List
    {
        /// <summary>
        /// 请求是否成功（true 成功，false失败）
        /// </summary>
        [DataMember]
        public string success { get; set; }
        /// <summary>
        /// 学平台课件普通包列表
        /// </summary>
        [DataMember]
        public List<Bag> res_list { get; set; }
    }
}
