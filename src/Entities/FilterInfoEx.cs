/*
 * Wraps a list of Filter entries for data-contract serialization; the private field's name,
 * filter, is the serialized key, exposed as Filters.
 */
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace ElneTor.Entities
{
    /// <summary>
    /// 文件格式过滤器列表
    /// </summary>
    [DataContract]
    class FilterInfoEx
    {
        [DataMember]
        private List<Filter> filter;

        public List<Filter> Filters
        {
            get { return filter; }
            set { filter = value; }
        }
    }
}
