/*
 * Maps the server's common JSON reply; the lowercase property names are the serialized key names.
 */
using System.Runtime.Serialization;

namespace ElneTor.Entities
{
    /// <summary>
    /// 服务器的通用返回: {"success":true,"info":"..."}
    /// </summary>
    [DataContract]
    public class SuccessInfo
    {
        [DataMember]
        public bool success { get; set; }
        [DataMember]
        public string info { get; set; }
    }
}
