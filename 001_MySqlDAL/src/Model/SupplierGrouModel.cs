/*
 * Nested result that groups goods under each supplier and splits each goods item by delivery line.
 * Totals are plain settable decimals that callers fill, not sums taken from the lists. Both lists
 * start empty rather than null, so callers can Add without a check.
 */
using System.Collections.Generic;

namespace MySqlDAL.Model
{
    /// <summary>
    /// 按供应商分组
    /// </summary>
    public class SupplierGroupResult
    {
        public string SupplierName { get; set; }          // 供应商名称
        public decimal TotalPurchased { get; set; }        // 该供应商采购总数
        public decimal TotalDelivered { get; set; }        // 该供应商配送总数
        public List<SupplierGoodsItem> GoodsList { get; set; } = new List<SupplierGoodsItem>();
    }

    public class SupplierGoodsItem
    {
        public string GoodsName { get; set; }
        public decimal PurchasedAmount { get; set; }       // 该供应商该商品采购数
        public decimal DeliveredAmount { get; set; }       // 该供应商该商品配送数

        /// <summary>
        /// （线路名称, 配送数量）
        /// </summary>
        public List<LineDistribution> Lines { get; set; } = new List<LineDistribution>();
    }
}
