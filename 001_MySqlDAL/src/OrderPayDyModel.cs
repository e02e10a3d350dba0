/// <summary>
///  订单支付对应信息  类
/// </summary>
namespace MySqlDAL
{
    /// <summary>
    /// Amounts for one order payment. It covers the order total, the amount paid, the amounts
    /// covered by account balance and by discount coupons, and the coupon IDs as a single string.
    /// </summary>
    public class OrderPayDyModel
    {
        /// <summary>
        /// 订单总金额
        /// </summary>
        public decimal OrderMoney { get; set; }

        /// <summary>
        /// 支付总金额
        /// </summary>
        public decimal PayMoney { get; set; }

        /// <summary>
        /// 余额抵扣金额
        /// </summary>
        public decimal YeDkMoney { get; set; }

        /// <summary>
        /// 折扣券抵扣金额
        /// </summary>
        public decimal ZkjDkMoney { get; set; }

        /// <summary>
        /// 折扣券ID列表
        /// </summary>
        public string ZkjDkIDList { get; set; }
    }
}
