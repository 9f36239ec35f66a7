using System.Runtime.Serialization;



namespace ElneTor.Entities
{
    /// <summary>
    /// 文件格式过滤器
    /// </summary>
    [DataContract]
    public class Filter
    {
        /// <summary>
        /// 过滤器描述
        /// </summary>
        [DataMember]
        private string disc;
        /// <summary>
        /// 过滤器格式
        /// </summary>
        [DataMember]
        private string content;

        /// <summary>
        /// 过滤器描述
        /// </summary>
        public string FilterDisc
        {
            get { return this.disc; }
            set { disc = value; }
        }

        /// <summary>
        /// 文件过滤器内容
        /// </summary>
        public string FilterContent
        {
            get { return content; }
            set { content = value; }
        }
    }
}
