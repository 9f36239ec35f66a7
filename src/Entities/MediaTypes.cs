/*
 * Maps a response made of a filter string and a success flag; the private field names filter and
 * success are the data-contract keys, and the properties pass values through unchanged.
 */
using System.Runtime.Serialization;

namespace ElneTor.Entities
{
    /// <summary>
    /// 格式过滤器实体
    /// </summary>
    [DataContract]
    public class MediaTypes
    {
        [DataMember]
        private string filter;
        [DataMember]
        private bool success;

        /// <summary>
        /// 过滤器内容
        /// </summary>
        public string Filter
        {
            get { return filter; }
            set { filter = value; }
        }
        /// <summary>
        /// 请求是否正确的标记
        /// </summary>
        public bool Success
        {
            get { return success; }
            set { success = value; }
        }
    }
}
