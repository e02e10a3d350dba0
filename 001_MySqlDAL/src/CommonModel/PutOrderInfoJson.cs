namespace MySqlDAL.CommonModel
{
    /// <summary>
    /// 客户来货通知单T_ClientNoteInfo创建订单查询客户信息
    /// </summary>
    public class PutOrderInfoJson : PutOrderBaseJson
    {


        /// <summary>
        /// 客户编码
        /// </summary>
        public string ClientNo { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string ClientName { get; set; }

        /// <summary>
        /// 订单金额
        /// </summary>
        public decimal TotalServiceCharge { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// 单号—-传入 T_ClientNoteInfo表的ID
        /// </summary>
        public string SysTicketCode { get; set; }
    }
}
