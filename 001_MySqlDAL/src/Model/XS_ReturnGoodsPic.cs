namespace MySqlDAL.Model
{
    /// <summary>
    /// 销售目录商品退回照片绑核对表
    /// </summary>
    public class XS_ReturnGoodsPic
    {
        /// <summary>
        /// 退单号，与总表相同
        /// </summary>
        public string TicketCodeTic { get; set; }

        /// <summary>
        /// 明细表ID
        /// </summary>
        public string DetailID { get; set; }

        /// <summary>
        /// 来源   ps   kg   sj    配送、库管、司机  
        /// </summary>
        public string UserType { get; set; }

        /// <summary>
        /// 2个来源之下的 破损、少发、待退、盘盈   商品标识
        /// </summary>
        public string GoodsType { get; set; }

        /// <summary>
        /// 图片存储的路径
        /// </summary>
        public string PicUrl { get; set; }
    }
}
