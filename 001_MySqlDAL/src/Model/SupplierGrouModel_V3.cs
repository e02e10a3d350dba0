/*
 * Supplier grouping with pick-up totals: each supplier holds goods items, and each item holds
 * per-line delivery amounts and a confirmation text. Totals are plain values that callers fill,
 * and both lists start empty rather than null.
 */
using System.Collections.Generic;

namespace MySqlDAL.Model
{
    public class SupplierGroupV3Result
    {
        public string SupplierName { get; set; }
        public decimal TotalPickUpNum { get; set; }
        public decimal TotalPurchased { get; set; }
        public decimal TotalDelivered { get; set; }
        public List<SupplierGoodsItemV3Result> GoodsList { get; set; } = new List<SupplierGoodsItemV3Result>();
    }

    public class SupplierGoodsItemV3Result
    {
        public int ID { get; set; }
        public string GoodsCode { get; set; }
        public string GoodsName { get; set; }
        public string DictContent { get; set; }
        /// <summary>
        /// Quantity and TruesQuantity are int, while the delivered amount is decimal.
        /// </summary>
        public int Quantity { get; set; }
        public int TruesQuantity { get; set; }
        public string GoodsAddress { get; set; }
        public decimal DeliveredAmount { get; set; }
        /// <summary>
        /// 确认信息（确认人 + 时间），null 表示未确认
        /// </summary>
        public string ConfirmInfo { get; set; }

        public List<LineDistribution> Lines { get; set; } = new List<LineDistribution>();
    }
}
