namespace MySqlDAL.CommonModel
{
    public class CompanyInfoModel
    {
        /// <summary>
        /// 客户代码
        /// </summary>
        public string CustomerCode { get; set; }
        /// <summary>
        /// LOGO图片
        /// </summary>
        public string LogoUrl { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerTrueName { get; set; }

        /// <summary>
        /// 所属大区
        /// </summary>
        public string RDC { get; set; }

        /// <summary>
        /// 是否展示小程序渠道价差
        /// </summary>
        public string IsShowChannel { get; set; }

        /// <summary>
        /// 体验账号
        /// </summary>
        public string XcxTestAccount { get; set; }
    }
}
