using ElneTor.Views;

namespace ElneTor.Entities
{
    /// <summary>
    /// 一个资源包解析实体
    /// </summary>
    public class BagDealInfo
    {
        /// <summary>
        /// 资源包对应的UI实例
        /// </summary>
        public UcTaskPanel TaskPanel { get; set; }
        /// <summary>
        /// 资源包解析信息
        /// </summary>
        public Bag BagInfo { get; set; }
    }
}
