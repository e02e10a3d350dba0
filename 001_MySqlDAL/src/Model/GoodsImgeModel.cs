namespace MySqlDAL.Model
{
    /// <summary>
    /// 图片模型
    /// </summary>
    public class GoodsImgeModel
    {
        /// <summary>
        /// WebUrl路径
        /// </summary>
        public string WebUrl {get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodsCode { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// 是否为封面
        /// </summary>
        public string IsCoverPhoto { get; set; }
        /// <summary>
        /// 视频路径
        /// </summary>
        public string VideoUrl { get; set; }

        /// <summary>
        /// 图片数量
        /// </summary>
        public int PictureNum { get; set; }
    }
}
