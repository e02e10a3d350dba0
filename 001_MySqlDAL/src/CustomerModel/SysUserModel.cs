namespace MySqlDAL.CustomerModel
{
    /// <summary>
    /// 用户登录传参模型
    /// </summary>
    public class SysUserModel
    {

        /// <summary>
        /// 用户代码
        /// </summary>
        /// <returns></returns>
        public string UserID { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        /// <returns></returns>
        public string UserName { get; set; }
        //微信唯一表示
        public string openid { get; set; }

    }
}
