namespace MySqlDAL.Model
{
    /// <summary>
    /// Picture tied to one stock-out detail line through CKID.
    /// </summary>
    public partial class UploadPcitureModel
    {
        /// <summary>
        /// 图片id
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 出库明细表
        /// </summary>
        public string CKID { get; set; }

        /// <summary>
        /// 图片路径
        /// </summary>
        public string ImagUrl { get; set; }


    }
}
