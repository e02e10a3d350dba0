using System.Collections.Generic;
using MySqlDAL.Model.finance;

namespace MySqlDAL.Model
{
    /// <summary>
    /// OrderNoArray holds several order numbers in one string, split on ';'. The format of
    /// ApplyTime is only agreed in its comment, not enforced here.
    /// </summary>
    public class GetRefundRequestModel
    {
        /// <summary>
        /// 退款订单号为多个使用 ;拆分的字符串 
        /// </summary>
        public string OrderNoArray { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerCode { get; set; }
        /// <summary>
        /// 资金计划申请编号
        /// </summary>
        public string fApplyNumber { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string Sort { get; set; }
        /// <summary>
        /// 退款类型;1.退款后付款,2.付款后退款
        /// </summary>
        public string RefundType { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Note { get; set; }
        /// <summary>
        /// 退款申请日期yyyy-MM-dd HH:mm:ss
        /// </summary>
         public string ApplyTime { get; set; }
        /// <summary>
        /// 实退金额;填写线下退款金额
        /// </summary>
        public decimal TrueMoney { get; set; }
        /// <summary>
        /// 订单详情
        /// </summary>
        public List<GetRefundGoodsByOrderNoModel> orderGoodsDetail { get; set; }
    }
}
