namespace MySqlDAL.Model
{
    /// <summary>
    /// 供应商微信订单列表
    /// </summary>
    public class WeChatOrderListModel
    {

        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }
        /// <summary>
        /// 订单日期
        /// </summary>
        public string OrderDate { get; set; }
        /// <summary>
        /// 订单时间
        /// </summary>
        public string OrderTime { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// 送货地址
        /// </summary>
        public string SendAdd { get; set; }
        /// <summary>
        /// 收货人
        /// </summary>
        public string Receiver { get; set; }
        /// <summary>
        /// 收货人电话
        /// </summary>
        public string ReceiverTel { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Note { get; set; }
        /// <summary>
        /// 线路
        /// </summary>
        public string Line { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerCode { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// 提货方式
        /// </summary>
        public string HandType { get; set; }
        /// <summary>
        /// 销售员编号
        /// </summary>
        public string SaleCode { get; set; }
        /// <summary>
        /// 销售员名称
        /// </summary>
        public string SaleName { get; set; }
        /// <summary>
        /// 订单类型.-08追加订单
        /// </summary>
        public string OrderType { get; set; }
        /// <summary>
        /// 优惠券（判断是否有赠品）
        /// </summary>
        public string Coupon { get; set; }
        /// <summary>
        /// 订单超时时间
        /// </summary>
        public string AddTime { get; set; }
        /// <summary>
        /// 剩余秒数
        /// </summary>
        public string SecondNum { get; set; }
        /// <summary>
        /// 应付金额
        /// </summary>
        public decimal yukuan { get; set; }
        /// <summary>
        /// 支付时间
        /// </summary>
        public string PayTime { get; set; }
        /// <summary>
        /// 第三方支付方式
        /// </summary>
        public string DisplayNumType { get; set; }
        /// <summary>
        ///如果为特价商品（pifaId>0   为1，否则为0） 
        /// </summary>
        public string IsSaleSpecials { get; set; }

        /// <summary>
        /// 订单详细表重新计算后的订单金额
        /// </summary>
        public decimal RecalculateMoney { get; set; }


        /// <summary>
        /// 下单途径 
        /// </summary>
        public string OrderSource { get; set; }
        

    }

    /// <summary>
    /// 订单来源
    /// </summary>
    public enum OrderSource
    {
        /// <summary>
        /// 常规系统中的下单途径均为空
        /// </summary>
        OnLine =1,
        /// <summary>
        /// 只有线下单为2
        /// </summary>
        Offline=2,
        /// <summary>
        /// H5为3
        /// </summary>
        H5=3
    }
}
