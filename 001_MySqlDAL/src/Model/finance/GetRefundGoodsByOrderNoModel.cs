namespace MySqlDAL.Model.finance
{
    /// <summary>
    /// The prices are strings, so they must be parsed before any arithmetic; the quantity fields
    /// are ints.
    /// </summary>
    public class GetRefundGoodsByOrderNoModel
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodsCode { get; set;}
        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string DictContent { get; set; }
        /// <summary>
        /// 当前价格
        /// </summary>
        public string CurPrice { get; set; }
        /// <summary>
        /// 采购价格
        /// </summary>
        public string OldPrice { get; set; }
        /// <summary>
        /// 分拣时间
        /// </summary>
        public string SortTime { get; set; }
        /// <summary>
        /// 配送时间
        /// </summary>
        public string DeliveryTime { get; set; }
        /// <summary>
        /// 采购数量
        /// </summary>
        public int CGqty { get; set; }
        /// <summary>
        /// 已分拣数量
        /// </summary>
        public int FJqty { get; set; }
        /// <summary>
        /// 已配送数量
        /// </summary>
        public int PSqty { get; set; }
        /// <summary>
        /// 待退货数量
        /// </summary>
        public int TQqty { get; set; }
    }
}
