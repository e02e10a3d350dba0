using MySqlDAL.Tools;

namespace MySqlDAL.CommonModel
{
    /// <summary>
    /// 一级类别
    /// </summary>
    public class ParentGoodsCategoryModel
    {
        /// <summary>
        /// 商品类别ID
        /// </summary>
        public string ParentCagegoryID { get; set; }
        /// <summary>
        /// 品类名称
        /// </summary>
        public string ParentCagegoryName { get; set; }
        /// <summary>
        /// 图片地址
        /// </summary>
        public string ImgUrl { get; set; }
    }
}
