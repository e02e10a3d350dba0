using System;
using MySqlDAL.Tools;

namespace MySqlDAL.CommonModel
{
    /// <summary>
    /// AddDate is a non-nullable DateTime, unlike the string dates in the other map model.
    /// </summary>
    public class MapClientOrderModel
    {
        /// <summary>
        /// 客户编码
        /// </summary>
        public string ClientNo { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public DateTime AddDate { get; set; }

        /// <summary>
        /// 序号
        /// </summary>
        public int rn { get; set; }
    }
}
