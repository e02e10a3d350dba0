namespace MySqlDAL.Model.finance
{
    /// <summary>
    /// GoodsCount is the number of goods chosen for return on this request.
    /// </summary>
    public class GetRefOrderListModel
    {
        /// <summary>
        /// 申请单号
        /// </summary>
        public string OrderNo { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerCode { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// 申请联系人
        /// </summary>
        public  string ApplyContacter { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string ContactTel { get; set; }
        /// <summary>
        /// 申请时间
        /// </summary>
        public string ApplyTime { get; set; }
        
        /// <summary>
        /// 申请备注
        /// </summary>
        public string ApplyNote { get; set; }
        /// <summary>
        /// s所选退货商品数量
        /// </summary>
        public int GoodsCount { get; set; }
    }
}
