namespace MySqlDAL.CommonModel
{
    /// <summary>
    /// 退补订单公共数据结构
    /// </summary>
    public class PutOrderBaseJson
    {
        /// <summary>
        /// 订单类别
        /// </summary>
        public string OrderType { get; set; }
        /// <summary>
        /// 操作人编号
        /// </summary>
        public string OpUserID { get; set; }
        /// <summary>
        /// 操作人姓名
        /// </summary>
        public string OpUserName { get; set; }
    }
}
