namespace MySqlDAL.CommonModel
{
    /// <summary>
    /// Every field defaults to an empty string, so a login body missing a field yields "" rather
    /// than null.
    /// </summary>
    public class LoginModel
    {
        /// <summary>
        /// 登录账号
        /// </summary>
        public string userid { get; set; } = "";
        /// <summary>
        /// 登录密码
        /// </summary>
        public string userPwd { get; set; } = "";

        /// <summary>
        /// 用户域名，用于后台检索客户信息
        /// </summary>
        public string DominName { get; set; } = "";

        /// <summary>
        /// 用户微信unionid
        /// </summary>
        public string unionid { get; set; } = "";

        /// <summary>
        /// 用户微信openid
        /// </summary>
        public string openid { get; set; } = "";
        /// <summary>
        /// 用户验证类型 web来自网页端 xcx来自小程序
        /// </summary>
        public string type { get; set; } = "";
    }
}
