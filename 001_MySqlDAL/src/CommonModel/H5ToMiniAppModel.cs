namespace MySqlDAL.CommonModel
{
    /// <summary>
    /// H5跳转小程序传的参数
    /// </summary>
    public class H5ToMiniAppModel
    {
        /// <summary>
        /// 小二编号
        /// </summary>
        public string XcxYsId { get; set; }
        /// <summary>
        /// 小程序跳转的地址
        /// </summary>
        public string XcxMiniAppPath { get; set; }
    }
}
