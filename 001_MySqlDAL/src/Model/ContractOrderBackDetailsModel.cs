namespace MySqlDAL.Model
{
    /// <summary>

    ///     签收单 退货明细

    /// </summary>

    public class ContractOrderBackDetailsModel
    {
        /// <summary>
        /// Quantities are int and prices decimal; canBackQty is the quantity that may still be
        /// returned.
        /// </summary>
        public int ID {  get; set; }

        public string GoodsCode { get; set; }

        /// <summary>

        /// 商品名称

        /// </summary>

        public string GoodsName { get; set; }

        /// <summary>

        /// 规格

        /// </summary>

        public string DictContent { get; set; }

        /// <summary>

        /// 数量

        /// </summary>

        public int Quantity { get; set; }

        /// <summary>

        ///  实发数量
        /// </summary>

        public int TruesQuantity { get; set; }

        /// <summary>

        /// 仓库地址

        /// </summary>

        public string GoodsAddress { get; set; }

        /// <summary>

        /// 退货数量
        /// </summary>

        public int BackQuantity { get; set; }

        /// <summary>
        /// 退货原因
        /// </summary>
        public string BackReason { get; set; }

        /// <summary>

        /// 可退货数量
        /// </summary>

        public int canBackQty { get; set; }

        /// <summary>

        /// 当前价格
        /// </summary>

        public decimal cGoodsPrice { get; set; }

        /// <summary>

        /// 下单价格
        /// </summary>

        public decimal oGoodsPrice { get; set; }
    }
}
