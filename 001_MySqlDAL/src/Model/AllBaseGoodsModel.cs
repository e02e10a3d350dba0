/*
 * Extends GoodsDetailsModel with enable state and parent category; its PictureUrl and Note hide
 * the base ones, and Note starts as "" rather than null.
 */
using MySqlDAL.CommonModel;

namespace MySqlDAL.Model
{
    /// <summary>
    /// 全部商品列表
    /// </summary>
    public class AllBaseGoodsModel : GoodsDetailsModel
    {
        /// <summary>
        /// 是否禁用
        /// </summary>
        public string IsEnable { get; set; }
        /// <summary>
        /// 图片Url
        /// </summary>
        public string PictureUrl { get; set; }

        public string ParentCagegoryID { get; set; }
        public string ParentCagegoryName { get; set; }
        public string Note { get; set; }="";
    }
}
