using System;

namespace MySqlDAL.CommonModel
{
    /// <summary>
    /// 客户端-banner图数据结构
    /// </summary>
    public class PhoneHomeBannerTableModel
    {
        /// <summary>
        /// 类型：普通/秒杀等
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 图片URL地址
        /// </summary>
        public string BannerUrl { get; set; }

        /// <summary>
        /// 点击类型
        /// </summary>
        public string ClieckType { get; set; }
        /// <summary>
        /// 活动名称
        /// </summary>
        public string ActiveName { get; set; }
        /// <summary>
        /// 积分活动ID
        /// </summary>
        public string MainEditID { get; set; }
    }
}
