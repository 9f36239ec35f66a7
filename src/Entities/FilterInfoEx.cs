using System.Collections.Generic;

using System.Runtime.Serialization;

namespace ElneTor.Entities
{
    /// <summary>
    /// The class is marked as a data contract, but its field carries no DataMember attribute.
    /// </summary>
    [DataContract]
    class FilterInfoEx
    {
        private List<Filter> filter;

        public List<Filter> Filters
        {
            get { return filter; }
            set { filter = value; }
        }
    }
}
