namespace MySqlDAL.Model
{
    /// <summary>
    /// All values are text, including the visit date, so ordering by date needs a parse.
    /// </summary>
    public class ClientVisitBySalesPersonModel
    {
        /// <summary>
        /// 客户编号
        /// </summary>
        public string ClientNo { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string ClientName { get; set; }
        /// <summary>
        /// 拜访日期
        /// </summary>
        public string VisitTime { get; set; }
        /// <summary>
        /// 拜访方式.电话拜访 或者 地址拜访
        /// </summary>
        public string VisitType { get; set; }
        /// <summary>
        /// 拜访账号
        /// </summary>
        public string VisitAccount { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string VisitNote { get; set; }
        /// <summary>
        /// 是否有效 有效拜访、无效拜访
        /// </summary>
        public string IsValid { get; set; }				
    }
}
