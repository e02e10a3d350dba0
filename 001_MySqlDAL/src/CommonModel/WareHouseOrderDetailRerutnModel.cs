using System.Collections.Generic;

namespace MySqlDAL.CommonModel
{
    /// <summary>
    /// Dates are strings, so their format comes from whatever fills the model.
    /// </summary>
    public class WareHouseOrderDetailRerutnModel
    {
        //单据日期
        public string AddDate { get; set; }
        //单号
        public string TicketCode { get; set; }
        //配送单编号
        public string PsTicketCode { get; set; }
        //客户编码
        public string ClientNo { get; set; }
        //客户简称
        public string ClientName { get; set; }
        //地址
        public string Address { get; set; }
        //客户片区
        public string ClientArea { get; set; }
        //申请小二姓名
        public string AddName { get; set; }
        //合计数量
        public decimal TotalQty { get; set; }
        //优惠金额
        public decimal TotalDiscountAmount { get; set; }
        //实收服务费
        public decimal TotalTrueServiceCharge { get; set; }
        //余额抵扣
        public decimal YedkMoney { get; set; }
        //折扣后
        public decimal ZkjMoney { get; set; }
        //总金额
        public decimal TotalMoney { get; set; }
       
        //已支付
        public decimal YzfMoney { get; set; }
        //待退回
        public decimal DthMoney { get; set; }
        //已退回
        public decimal YthMoney { get; set; }
        //未支付
        public decimal WzfMoney { get; set; }
        //支付状态
        public string PayState { get; set; }
        //订单状态
        public string State { get; set; }
        //是否支付完成
        public string PayIsFinish { get; set; }

        /// <summary>
        /// 到期时间
        /// </summary>
        public string ExpirationTime { get; set; }

        /// <summary>
        /// 退补类别：退货/溢损
        /// </summary>
        public string TicketType { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Note { get; set; }
        /// <summary>
        /// 门店档案：主档/门店1/门店2
        /// </summary>
        public string StoreNo { get; set; }
        /// <summary>
        /// 申请明细
        /// </summary>
        public List<GoodsDetail> OrderGoods { get; set; }
        /// <summary>
        /// 确认明细
        /// </summary>
        public List<GoodsDetail> RturnGoods { get; set; }
    }

    /// <summary>
    /// 商品明细
    /// </summary>
    public class GoodsDetail
    {
        /// <summary>
        /// 一级类别代码
        /// </summary>
        public string ParentCagegoryID { get; set; }
        /// <summary>
        /// 一级类别名称
        /// </summary>
        public string ParentCagegoryName { get; set; }

        /// <summary>
        /// 二级类别代码
        /// </summary>
        public string CagegoryID { get; set; }

        /// <summary>
        /// 二级类别名称
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// 货物名称
        ///</summary>
        public string GoodsName { get; set; }

        ///<summary>
        ///参数
        ///</summary>
        public string DictContent { get; set; }
        /// <summary>
        ///折扣价
        ///</summary>
        public decimal DiscountPrice { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal Quantity { get; set; }

    }
}
