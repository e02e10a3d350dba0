namespace MySqlDAL.Model
{
    /// <summary>
    /// 销售目录商品退货模型类 主体
    /// </summary>
    public class XsReturnGoodsModel_Total
    {
        /// <summary>
        /// 销售员ID
        /// </summary>
        public string XsUserID { get; set; }

        /// <summary>
        /// 销售员姓名
        /// </summary>
        public string XSUserName { get; set; }

        /// <summary>
        /// 配送员单号
        /// </summary>
        public string PsTicketCode { get; set; }

        /// <summary>
        /// 退单号
        /// </summary>
        public string RtTicketCode { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Note { get; set; }
    }
}
