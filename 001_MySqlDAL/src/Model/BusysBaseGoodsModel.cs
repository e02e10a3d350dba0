using MySqlDAL.CommonModel;

namespace MySqlDAL.Model
{
    /// <summary>
    /// 商品列表 繁忙商品
    /// </summary>
    public class BusysBaseGoodsModel : GoodsDetailsModel
    {
        /// <summary>
        /// 采购数量
        /// </summary>
        public decimal BuyNumber { get; set; }
        /// <summary>
        /// 总销量
        /// </summary>
        public decimal ProportionValue { get; set; }
        /// <summary>
        /// 售价
        /// </summary>
        public decimal SalePrice { get; set; }

        /// <summary>
        /// 月销售
        /// </summary>
        public decimal MonthSaleQty { get; set; }
        /// <summary>
        /// 周销售
        /// </summary>
        public decimal WeekSaleQty { get; set; }
        /// <summary>
        /// 日销售
        /// </summary>
        public decimal DaySaleQty { get; set; }
    }
}
