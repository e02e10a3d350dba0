namespace MySqlDAL.Model
{
    /// <summary>
    /// Row for the delivery print list. Totals are float, so large amounts can lose cents. Both
    /// times are kept as strings and are not parsed here.
    /// </summary>
    public class PsPrintOrderModel
    {
        /// <summary>
        /// 单号
        /// </summary>
        public string TicketCode { get; set; }
        /// <summary>
        /// 店名
        /// </summary>
        public string ClientName { get; set; }
        /// <summary>
        /// 店编号
        /// </summary>
        public string ClientNo { get; set; }
        /// <summary>
        /// 送货地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 区域
        /// </summary>
        public string ClientArea { get; set; }

        /// <summary>
        /// 商品总数
        /// </summary>
        public float TotalQty { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public float TotalDiscountAmount { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string PrintState { get; set; }
        /// <summary>
        /// 添加时间
        /// </summary>
        public string AddTime { get; set; }
        /// <summary>
        /// 添加人
        /// </summary>
        public string AddUser { get; set; }
        /// <summary>
        /// 打印时间
        /// </summary>
        public string PrintTime { get; set; }
    }
}
