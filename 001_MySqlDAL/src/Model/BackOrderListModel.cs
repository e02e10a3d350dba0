namespace MySqlDAL.Model
{
    /// <summary>
    ///     退单列表
    /// </summary>
    public class BackOrderListModel
    {
        /// <summary>
        /// 退单编号
        /// </summary>
        public string BackOrderNo { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string S_Status { get; set; }
        /// <summary>
        /// 审核备注
        /// </summary>
        public string S_Note { get; set; }
        /// <summary>
        /// 审核时间
        /// </summary>
        public string S_Time { get; set; }
    }
}
