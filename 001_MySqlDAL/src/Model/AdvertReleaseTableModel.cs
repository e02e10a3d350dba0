using MySqlDAL.CommonModel;
namespace MySqlDAL.Model
{
    /// <summary>
    /// 广告发布表
    /// </summary>
    public class AdvertReleaseTableModel
    {
        /// <summary>
        /// 供应商下的店铺编码
        /// </summary>
        public string CustomerCode { get; set; }

        /// <summary>
        /// 广告图片
        /// </summary>
        public string PicPath { get; set; }

        /// <summary>
        /// 关联 跳转
        /// </summary>
        public string LinkUrl { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Note { get; set; }

        //发布状态
        public string RelaseState { get; set; }
        /// <summary>
        /// The time is kept as text; its format is set by whoever fills it.
        /// </summary>
        public string RelaseTime { get; set; }
        public string RelaseUser { get; set; }
    }
}
