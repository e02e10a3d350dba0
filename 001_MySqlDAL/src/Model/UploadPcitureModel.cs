namespace MySqlDAL.Model
{
    /// <summary>
    /// AddName and IsCheck carry the meanings given in their comments, not what the names suggest.
    /// IsCheck holds "true" or "false" as text.
    /// </summary>
    public partial class UploadPcitureModel
    {
        /// <summary>
        /// 企业
        /// </summary>
        public string CustomerCode { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string GoodsCode { get; set; }
         /// <summary>
        /// 图片
        /// </summary>
        public string PicPath { get; set; }
        /// <summary>
        /// 是否上传过图片 false不，true 是
        /// </summary>
        public string IsCheck { get; set; }
        /// <summary>
        /// 操作人,商品图片表的ID信息
        /// </summary>
       public string AddName { get; set; }

    }
}
